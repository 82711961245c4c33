// Stand-in for the Visifire charts' DataSeries, with only the members Dorsavo uses.
using System.Collections.ObjectModel;

namespace Visifire.Charts
{
    public class DataSeries
    {
        private readonly ObservableCollection<DataPoint> _dataPoints = new ObservableCollection<DataPoint>();

        public ObservableCollection<DataPoint> DataPoints
        {
            get { return _dataPoints; }
        }

        public RenderAs RenderAs { get; set; }

        /// <summary>Whether each point shows its value as a label.</summary>
        public bool LabelEnabled { get; set; }

        public LabelStyles LabelStyle { get; set; }

        /// <summary>The .NET number format of the value labels, for example "0.0km".</summary>
        public string YValueFormatString { get; set; }
    }
}
