// Stand-in for DevExpress.XtraBars: the arguments of a bar item's click.
using System;

namespace DevExpress.XtraBars
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
