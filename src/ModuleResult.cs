namespace PluginInterface
{
    /// <summary>
    /// What a module gives back to its caller: how it ended and, when it sends any, its values.
    /// </summary>
    public class ModuleResult
    {
        private ModuleResultType _resultType;
        private object[] _resultList;

        public ModuleResult(ModuleResultType resultType)
            : this(resultType, null)
        {
        }

        public ModuleResult(ModuleResultType resultType, object[] resultList)
        {
            _resultType = resultType;
            _resultList = resultList;
        }

        public ModuleResultType resultType
        {
            get { return _resultType; }
        }

        /// <summary>
        /// The values the module sent back; null when it sent none.
        /// </summary>
        public object[] resultList
        {
            get { return _resultList; }
        }
    }
}
