using _3S.CoDeSys.CFCObject;
using _3S.CoDeSys.ToolBox;
using Seldelio.Common.Properties;
using System;
using System.Drawing;
using System.Resources;
using System.Web;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Toolbox entry that drops a DefaultBoxType block into the diagram with a suggested instance
    /// name.
    /// </summary>
    public class SeldelioCFCCustomToolBoxItem : ICFCCustomToolBoxItem2
    {
        #region members

        private string defaultBoxType;
        private string defaultBoxInstance;
        private string description;
        private IToolBoxCategory category;

        #endregion

        #region public properties
        public string DefaultBoxType {
            get {
                return this.defaultBoxType;
            }
        }

        public string DefaultBoxInstance {
            get {
                return this.defaultBoxInstance;
            }
        }

        /// Gets the tool box category.
        /// The tool box category.

        public IToolBoxCategory Category {
            get {
                return this.category;
            }
        }

        /// Gets the tool tip text of the item. You may want to use this text to explain in a
        /// more detailed way what this item does. If the description is null or empty, no tooltip
        /// will be shown.
        public string Description {
            get {
                return this.description;
            }
        }

        /// Gets whether the tool box item can be dragged into an editor.
        public bool Draggable {
            get {
                return true;
            }

        }

        /// Gets whether the tool box item can be dropped into a project.
        public bool Enabled {
            get {
                return true;
            }
        }

        /// Returns the large icon of the tool box item, which is the small icon.
        public Icon LargeIcon {
            get {
                return this.SmallIcon;
            }
        }

        /// <summary>
        /// Unlike the other values, the name can be replaced after construction.
        /// </summary>
        public string Name {
            get {
                return this.name;
            }

            set {
                name = value;
            }
        }

        /// Returns a small icon of the tool box item.
        public Icon SmallIcon {
            get {
                return (Seldelio.Common.Properties.Resources.PC_Black);
            }
        }



        public string InstanceName { get; set; }

        public bool LockInstanceName { get; set; }

        #endregion

        #region ctor
        /// <summary>
        /// Leaves the instance name unlocked and derives it from the box type.
        /// </summary>
        public SeldelioCFCCustomToolBoxItem(string toolBoxItemName, string toolBoxItemDescription, string defaultBoxType, IToolBoxCategory category) : this(toolBoxItemName, toolBoxItemDescription, defaultBoxType, category, false, null) {
        }

        /// <summary>
        /// Derives the instance name from the box type.
        /// </summary>
        public SeldelioCFCCustomToolBoxItem(string toolBoxItemName, string toolBoxItemDescription, string defaultBoxType, IToolBoxCategory category, bool lockInstanceName) : this(toolBoxItemName, toolBoxItemDescription, defaultBoxType, category, lockInstanceName, null) {
        }

        private String name = String.Empty;

        /// <summary>
        /// The other constructors chain here, so this is the only place the fields are set.
        /// </summary>
        public SeldelioCFCCustomToolBoxItem(string toolBoxItemName, string toolBoxItemDescription, string defaultBoxType, IToolBoxCategory category, bool lockInstanceName, string instanceName) {
            this.name = toolBoxItemName;
            this.description = toolBoxItemDescription;
            this.defaultBoxType = defaultBoxType;
            this.category = category;
            // When no instance name is given, trailing underscores are stripped from the box type
            // and "_1" is appended, so "PID_" and "PID" both give "PID_1". Only null triggers
            // this; an empty string is kept as the name. A null box type with a null instance name
            // throws here.
            this.InstanceName = instanceName == null ? defaultBoxType.TrimEnd('_') + "_1" : instanceName;
            // The default instance is a copy of the name at construction; later writes to
            // InstanceName do not change DefaultBoxInstance.
            this.defaultBoxInstance = this.InstanceName;
            this.LockInstanceName = lockInstanceName;
        }

        #endregion

    }

    /// <summary>
    /// Category whose title and description are fixed at construction.
    /// </summary>
    public class VariableNameToolBoxCategory : IToolBoxCategory {
        string text;
        string description;

        public VariableNameToolBoxCategory(string text, string description) {
            this.text = text;
            this.description = description;
        }

        public string Description {
            get {
                return this.description;
            }
        }

        public string Text {
            get {
                return this.text;
            }
        }
    }
}
