/*
 * Callback type that takes a module name and arguments and returns a ModuleResult.
 */
using System;

namespace PluginInterface
{
    public delegate ModuleResult TOnSenderCallModule(string moduleName, params Object[] _param);

}
