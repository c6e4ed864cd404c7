/*
 * A polygon or polyline ROI built from an observable list of points. Each change to the list
 * recomputes the bounding rectangle in ROIRect and invokes GraphicsChanged, whether it comes from
 * AddPoint, from direct edits or from swapping the whole collection. GetActualPoints hands out a
 * snapshot array rather than the live collection.
 */
using System.Linq;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace DrawingTool.Factory.Material
{
    public class PolygonViewModel : ROIViewModelBase
    {

        /// <summary>
        /// If the polygon is closed.
        /// </summary>
        private bool isClosed;

        /// <summary>
        /// Defaults to EvenOdd in the one-argument constructor; both constructors write the field
        /// directly, so no PropertyChanged is raised for it there.
        /// </summary>
        private FillRule fillRule;

        /// <summary>
        /// We need to raise a new event when Points collection is changed. 
        /// But how can we know when to raise this event in the Points property?
        /// 
        /// To do so, we need to handle the DP CollectionChanged event
        /// </summary>
        private ObservableCollection<Point> points = new ObservableCollection<Point>();

        public ObservableCollection<Point> Points {
            get
            {
                return points;
            }

            set
            {
                // Unhooks the old collection first so later edits to it no longer update this
                // polygon.
                if (points != null)
                {
                    points.CollectionChanged -= Points_CollectionChanged;
                }

                points = value;

                if (points != null)
                {
                    points.CollectionChanged += Points_CollectionChanged;
                }

                // The new collection may already hold points, so the bounds are rebuilt and
                // listeners are told at once, even when value is null.
                UpdateROIRect();

                GraphicsChangedHandler?.Invoke(this);
            }
        }

        public bool IsClosed { get => isClosed; set => SetProperty(ref isClosed, value); }
        public FillRule FillRule { get => fillRule; set => SetProperty(ref fillRule, value); }

        public PolygonViewModel(bool isClosed)
        {
            // The collection from the field initializer never passes through the property setter,
            // so its handler is attached here.
            this.Points.CollectionChanged += Points_CollectionChanged;
            this.IsClosed = isClosed;
            this.fillRule = FillRule.EvenOdd;
        }

        public PolygonViewModel(bool isClosed, FillRule fillRule)
        {
            this.Points.CollectionChanged += Points_CollectionChanged;
            this.IsClosed = isClosed;
            this.fillRule = fillRule;
        }

        private void Points_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateROIRect();

            GraphicsChangedHandler?.Invoke(this);
        }

        public override Point[] GetActualPoints()
        {
            //Return a deep copy of points collection
            return Points.ToArray();
        }

        public void AddPoint(Point point)
        {
            this.Points.Add(point);
            UpdateROIRect();

            GraphicsChangedHandler?.Invoke(this);
        }

        private void UpdateROIRect()
        {
            // An empty or null list gives Rect.Empty rather than a zero-size rectangle at the
            // origin.
            if (Points == null || Points.Count == 0)
            {
                _roiRect = Rect.Empty;
                OnPropertyChanged("ROIRect");
                return;
            }
            double minX = Points.Select(p => p.X).Min();
            double minY = Points.Select(p => p.Y).Min();
            double maxX = Points.Select(p => p.X).Max();
            double maxY = Points.Select(p => p.Y).Max();
            // Example: points (0.2,0.5), (0.6,0.1) and (0.4,0.9) give a rect from (0.2,0.1) to
            // (0.6,0.9), width 0.4 and height 0.8. PropertyChanged is raised by hand because
            // ROIRect has no setter.
            _roiRect = new Rect(new Point(minX, minY), new Point(maxX, maxY));
            OnPropertyChanged("ROIRect");
        }


    }
}
