/*
 * PosPayShares holds a list of cPosPayShare entries, which its constructor leaves null; each entry
 * pairs a machine id (default -1) and a name with an amount.
 */
using System.Collections.Generic;

namespace PluginInterface
{
    public class PosPayShares
    {
        public List<cPosPayShare> shares;

        public PosPayShares()
        { 
        }
    }
    public class cPosPayShare
    {
        public int pos_machine_id = -1;
        public string name = string.Empty;
        public decimal Amount = 0;

        public cPosPayShare()
        { 
        }
    }
}
