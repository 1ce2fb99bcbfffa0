// Stand-in for the Windows Phone 8 SDK: System.Windows.Input gesture and manipulation event arguments.
namespace System.Windows.Input
{
    /// <summary>
    /// Only Handled is kept here; the SDK's GestureEventArgs also offers GetPosition, which this
    /// stub lacks.
    /// </summary>
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; set; } = new ManipulationDelta();
        public bool Handled { get; set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationVelocities FinalVelocities { get; set; }
        public bool IsInertial { get; set; }
        public bool Handled { get; set; }
    }

    public class ManipulationDelta
    {
        public Point Scale { get; set; }
        public Point Translation { get; set; }
    }

    public class ManipulationVelocities
    {
        public Point ExpansionVelocity { get; set; }
    }
}
