using System;
using System.Windows.Media;
using Seldelio.AP.Common.Scope;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// Serializable so setups can be saved; the event field is excluded so subscribers are not
    /// written out.
    /// </summary>
    [Serializable]
    public class ScopeChannel : IScopeChannel3
    {
        #region Private fields
        private bool autoScale = true;
        private string name = string.Empty;
        private string units = string.Empty;
        private string colorString = string.Empty;
        private uint lineWidth = 1;
        private uint index;
        private double max = 10.0f;
        private double min;
        private uint parameterTag;
        private string parameterType = string.Empty;
        #endregion Private fields

        #region Constructors/Destructor
        public ScopeChannel()
        {
        }
        #endregion Constructors/Destructor

        #region Events
        [field: NonSerialized]
        public event EventHandler ChannelChanged;
        #endregion Events

        #region Properties - Accessed

        public bool AutoScale
        {
            get
            {
                return this.autoScale;
            }
            set
            {
                this.autoScale = value;
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public uint ChannelNo
        {
            get
            {
                return this.Index + 1;
            }
        }

        public Color Color
        {
            get
            {
                // An empty colour string makes ConvertFromString fail, so Color should be set
                // before it is read.
                return (Color)ColorConverter.ConvertFromString(this.colorString);
            }
            set
            {
                this.colorString = value.ToString();
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public uint Index
        {
            get
            {
                return this.index;
            }
            set
            {
                this.index = value;
            }
        }

        public uint LineWidth
        {
            get
            {
                return this.lineWidth;
            }
            set
            {
                this.lineWidth = value;
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public double Max
        {
            get
            {
                return this.max;
            }
            set
            {
                // Max below Min is ignored with no event; Min and Max must be changed in an order
                // that keeps min <= max.
                if (value >= this.min)
                {
                    this.max = value;
                    this.ChannelChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        public double Min
        {
            get
            {
                return this.min;
            }
            set
            {
                if (value <= this.max)
                {
                    this.min = value;
                    this.ChannelChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// An empty name, or "invalid tag" in any case, is replaced by "Channel N" using the
        /// 1-based channel number, and the replacement is stored.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(this.name))
                {
                    this.name = "Channel " + "" + this.ChannelNo.ToString();
                }
                else
                {
                    if (this.name.ToLower() == "invalid tag")
                    {
                        this.name = "Channel " + "" + (this.ChannelNo).ToString();
                    }
                }
                return this.name;
            }
            set
            {
                this.name = value; this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public uint ParameterTag
        {
            get
            {
                return this.parameterTag;
            }
            set
            {
                this.parameterTag = value;
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public string ParameterType
        {
            get
            {
                return this.parameterType;
            }
            set
            {
                this.parameterType = value;
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        public string ParentDriveName { get; set; }

        public string Units
        {
            get
            {
                return this.units;
            }
            set
            {
                this.units = value;
                this.ChannelChanged?.Invoke(this, new EventArgs());
            }
        }

        #endregion Properties - Accessed

        #region Methods

        public override string ToString()
        {
            return this.ChannelNo.ToString() + " : " + this.ParameterTag.ToString() + " " + this.Name;
        }

        /// <summary>
        /// Writes fields directly and raises one change event instead of one per field; an inverted
        /// max/min pair is dropped and the old range kept.
        /// </summary>
        public void UpdateChannel(uint parameterTag, string name, string units, Color color, bool autoScale, double max, double min, string parameterType, uint lineWidth)
        {
            this.parameterTag = parameterTag;
            this.name = name;
            this.units = units;
            this.colorString = color.ToString();
            this.autoScale = autoScale;
            if (max >= min)
            {
                this.max = max;
                this.min = min;
            }
            this.parameterType = parameterType;
            this.lineWidth = lineWidth;
            this.ChannelChanged?.Invoke(this, new EventArgs());
        }

        #endregion Methods
    }
}
