/*
 * Callback type that receives a sender object plus any number of extra arguments.
 */
using System;

namespace PluginInterface
{
    public delegate void TOnModuleShown(Object sender, params Object[] _param);

}
