/*
 * Callback type that takes any number of untyped arguments and returns nothing.
 */
using System;

namespace PluginInterface
{
    public delegate void TOnActionBridge(params Object[] _param);    
}
