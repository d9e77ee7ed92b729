/*
 * Tree node for one parameter, also exposed through IParameterTreeNode, which maps the name and
 * tag onto the base node's Name and Id. The type is stored in upper case, and ParameterType works
 * out a short form of it on each read.
 */
using Seldelio.AP.Common.ParameterTreeBrowser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    public class ParameterTreeNodeVM : TreeNodeVM, IParameterTreeNode
    {
        #region Properties

        public override string NodeType => "ParameterTreeNodeVM";

        public string ParameterDefault { get; private set; }

        public string ParameterDescription { get; private set; }

        public string ParameterName => Name;

        /// <summary>
        /// The tag is narrowed to int for the base id and read back from Id, so a tag outside int
        /// range does not come back unchanged.
        /// </summary>
        public long ParameterTag => Id;

        public string ParameterType => GetTypeTerse();

        public string ParameterUnits { get; private set; }

        public string ParameterViewLevel { get; private set; }
        #endregion

        private string parameterType;
        

        #region Constructors

        public ParameterTreeNodeVM(string name, string parameterDescription, string parameterDefault, long parameterTag, string parameterType, string parameterUnits, 
            string parameterViewLevel, ITreeNode parentTreeNode) : base((int)parameterTag, parentTreeNode)
        {
            Name = name;
            this.ParameterDefault = parameterDefault;
            this.ParameterDescription = parameterDescription;
            // Upper-casing here makes prefix matching in GetTypeTerse case-independent; a null
            // type throws at this call.
            this.parameterType = parameterType.ToUpperInvariant();
            this.ParameterUnits = parameterUnits;
            this.ParameterViewLevel = parameterViewLevel;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// For example, ENUM types give ENUM, STRING(20) gives STRING, ARRAY[0..3] OF INT gives
        /// int[0..3], which is lower case because that branch works on lowered text, and other
        /// types return as stored. The parenthesis test runs before the array test, so an array
        /// type containing a parenthesis is cut at it.
        /// </summary>
        private string GetTypeTerse()
        {
            string result;

            if (parameterType.ToLowerInvariant().StartsWith("enum"))
            {
                result = "ENUM";
            }
            else if (parameterType.Contains("("))
            {
                try
                {
                    string[] fields = parameterType.Split('(');
                    result = fields[0];
                }
                catch
                {
                    result = parameterType;
                }
            }
            else if (parameterType.ToLowerInvariant().StartsWith("array"))
            {
                try
                {
                    string temp = parameterType.ToLowerInvariant().Replace("array", "");
                    temp = temp.Replace("of", "#");
                    string[] fields = temp.Split('#');
                    // Without OF there is no second field, so fields[1] throws and the upper-case
                    // type is returned.
                    result = fields[1].Trim() + fields[0].Trim();
                }
                catch
                {
                    result = parameterType;
                }
            }
            else
            {
                result = parameterType;
            }

            return result;
        }
        #endregion
    }
}
