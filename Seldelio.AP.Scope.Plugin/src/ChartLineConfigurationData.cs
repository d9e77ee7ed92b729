/*
 * Holds the settings and live data source for one chart channel and keeps a TeeChart Line in step
 * with them. A channel reads either a device parameter or an online variable, never both:
 * SetParameter and SetVariable each clear the other source and then raise change notifications for
 * Name and MonitorObject. The colour is kept as a Color struct with an inverse colour beside it.
 * The Red, Green and Blue setters push the new colour to the line and notify Colour and
 * InverseColour, whose getters refresh shared brushes.
 */
using Seldelio.AP.Common;
using Steema.TeeChart.WPF.Styles;
using System;
using System.ComponentModel;
using System.Windows.Media;
using _3S.CoDeSys.Core.Online;

namespace Seldelio.AP.Scope.Plugin
{
    public class ChartLineConfigurationData : INotifyPropertyChanged
    {
        private Line line;
        private IDataElementNode2 parameter;
        private IOnlineVarRef variable;
        private int id;
        private bool dataSourceIsParameter = true;
        /// <summary>
        /// Colour always returns this one brush instance, with its Color reset from colour on each
        /// read, so bindings see the same object with an updated colour.
        /// </summary>
        SolidColorBrush brush = new SolidColorBrush();
        System.Windows.Media.Color colour = System.Windows.Media.Color.FromArgb(255,0,0,0);
        SolidColorBrush pen = new SolidColorBrush();
        System.Windows.Media.Color penColour = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
        bool? enabled = false;
        bool? useLeftAxis = true;

        public ChartLineConfigurationData(Line line, int id,System.Windows.Media.Color colour)
        {
            this.line = line;
            this.id = id;
            this.colour = colour;
            // The inverse colour complements each channel bitwise, which equals 255 minus the
            // value as the channel setters compute it; for example R 200 gives 55, and alpha stays
            // fully opaque.
            this.penColour = System.Windows.Media.Color.FromArgb(255, (byte)~colour.R, (byte)~colour.G, (byte)~colour.B);
        }

        public bool? Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public bool? UseLeftAxis
        {
            get
            {
                return useLeftAxis;
            }
            set
            {
                useLeftAxis = value;
                // Only true selects the left axis; false and null both put the line on the right
                // axis.
                if (useLeftAxis==true)
                    this.line.CustomVertAxis = this.line.Chart.Axes.Left;
                else
                    this.line.CustomVertAxis = this.line.Chart.Axes.Right;
            }
        }

        public bool Configured
        {
            get
            {
                if(this.parameter!=null || this.variable!=null)
                {
                    return true;
                }

                return false;
            }
        }

        public float Value
        {
            get
            {
                try
                {
                    if (this.parameter != null)
                    {
                        float f;
                        // A parameter takes precedence over a variable; its value is read through
                        // its string form and parsed with the current culture, so text such as
                        // 12.5 gives 12.5 and unparsable text falls through to 0.
                        if (float.TryParse(parameter.OnlineValue.ToString(), out f))
                        {
                            return f;
                        }
                    }
                    else if (this.variable != null && this.variable.State == VarRefState.Ok)
                    {
                        // A variable is read only while its state is Ok; any other state also
                        // yields 0.
                        float f;
                        if (float.TryParse(variable.Value.ToString(), out f))
                        {
                            return f;
                        }
                    }
                }
                catch
                {

                    
                }
                // Returned when no source is set, parsing fails or reading throws, so 0 cannot be
                // told apart from a real zero reading.
                return 0;
            }
        }

        public string Name
        {
            get
            {
                if(this.parameter!=null)
                {
                    return this.parameter.VisibleName;
                }
                // Only parameters supply a name here, so a variable-backed or unconfigured channel
                // shows an empty name.
                return "";
            }
        }

        public Object MonitorObject
        {
            get
            {
                if (this.parameter != null)
                {
                    return this.parameter as Object;
                }
                return variable as object;
            }
        }

        public SolidColorBrush Colour
        {
            get
            {
                this.brush.Color = colour;
                return brush;
            }
        }

        public SolidColorBrush InverseColour
        {
            get
            {
                this.pen.Color = this.penColour;
                return pen;
            }
        }

        public byte Red
        {
            get
            {
                return colour.R;
            }
            set
            {

                // colour is a field holding a struct, so assigning R changes it in place; the
                // brushes pick up the change only on their next read, which the two notifications
                // trigger.
                colour.R = value;
                this.penColour.R = (byte)(255 - value);
                this.line.Color = colour;
                OnPropertyChanged("Colour");
                OnPropertyChanged("InverseColour");
            }
        }
        public byte Green
        {
            get
            {
                return colour.G;
            }
            set
            {

                colour.G = value;
                this.penColour.G = (byte)(255 - value);
                this.line.Color = colour;
                OnPropertyChanged("Colour");
                OnPropertyChanged("InverseColour");
            }
        }
        public byte Blue
        {
            get
            {
                return colour.B;
            }
            set
            {

                colour.B = value;
                this.penColour.B = (byte)(255 - value);
                this.line.Color = colour;
                OnPropertyChanged("Colour");
                OnPropertyChanged("InverseColour");
            }
        }

        public int ID
        {
            get
            {
                return id;
            }
        }

        public string EnableText
        {
            get
            {
                // Joins two localised strings around the channel id with spaces, so id 3 gives the
                // Channel string, then 3, then the Enable string.
                return Seldelio.Common.Localisation.Strings.Channel + " " + id.ToString() + " " + Seldelio.Common.Localisation.Strings.Enable;
            }
        }



        public void SetParameter(IDataElementNode2 parameter)
        {
            // The parameter must be non-null and implement IHasVisibleOnScreen, otherwise the cast
            // or property set below throws; the variable is then cleared so only one source stays
            // active.
            this.parameter = parameter;
            ((IHasVisibleOnScreen)this.parameter).IgnoreVisibleOnScreen = true;
            this.variable = null;
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("MonitorObject");
        }

        public void SetVariable(IOnlineVarRef variable)
        {
            this.variable = variable;
            if(this.parameter!=null)
            {
                // The old parameter's monitoring is switched off before it is dropped, so it is
                // not left monitored once the channel no longer uses it.
                this.parameter.IsMonitored = false;
                this.parameter = null;
            }
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("MonitorObject");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
