// Stand-in for Vuforia's trackables (Vuforia SDK): Trackable, ExtendedTrackable, VuMarkTarget and its InstanceId.
using System;
using System.Text;

namespace Vuforia
{
    public interface Trackable
    {
        string Name { get; }
    }

    public interface ExtendedTrackable : Trackable
    {
        bool StartExtendedTracking();
        bool StopExtendedTracking();
    }

    // One target of a loaded dataset (image, cylinder, multi, object or VuMark template).
    internal class DataSetTrackable : ExtendedTrackable
    {
        public string Name { get; private set; }
        public string Kind { get; private set; }
        public bool ExtendedTracking { get; private set; }

        public DataSetTrackable(string name, string kind)
        {
            Name = name;
            Kind = kind;
        }

        public bool StartExtendedTracking()
        {
            ExtendedTracking = true;
            VuforiaHost.Print("extended tracking started " + Name);
            return true;
        }

        public bool StopExtendedTracking()
        {
            ExtendedTracking = false;
            VuforiaHost.Print("extended tracking stopped " + Name);
            return true;
        }
    }

    public enum InstanceIdType { BYTES, STRING, NUMERIC }

    /// <summary>
    /// Nothing in this class assigns these properties, so DataType reads BYTES, both strings read
    /// null and NumericValue reads 0. The SDK fills them from the decoded VuMark.
    /// </summary>
    public class InstanceId
    {
        public InstanceIdType DataType { get; private set; }
        public string StringValue { get; private set; }
        public string HexStringValue { get; private set; }
        public ulong NumericValue { get; private set; }
    }

    public class VuMarkTarget : Trackable
    {
        public string Name { get; private set; }
        public InstanceId InstanceId { get; private set; }
    }
}
