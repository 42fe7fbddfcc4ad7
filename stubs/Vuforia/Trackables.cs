// Stand-in for Vuforia's trackables (Vuforia SDK): Trackable, ExtendedTrackable, VuMarkTarget and its InstanceId.
using System;
using System.Text;

namespace Vuforia
{
    public interface Trackable
    {
        string Name { get; }
        int ID { get; }
    }

    public interface ExtendedTrackable : Trackable
    {
        bool StartExtendedTracking();
    }

    // One target of a loaded dataset (image, cylinder, multi, object or VuMark template).
    internal class DataSetTrackable : ExtendedTrackable
    {
        static int s_NextId = 1;
        public string Name { get; private set; }
        public int ID { get; private set; }
        public string Kind { get; private set; }
        public bool ExtendedTracking { get; private set; }

        public DataSetTrackable(string name, string kind)
        {
            Name = name;
            Kind = kind;
            ID = s_NextId++;
        }

        public static int NextId() { return s_NextId++; }

        public bool StartExtendedTracking()
        {
            ExtendedTracking = true;
            VuforiaHost.Print("extended tracking started " + Name);
            return true;
        }
    }

    public enum InstanceIdType { BYTES, STRING, NUMERIC }

    public class InstanceId
    {
        public InstanceIdType DataType { get; private set; }
        public string StringValue { get; private set; }
        public string HexStringValue { get; private set; }
        public ulong NumericValue { get; private set; }

        internal InstanceId(InstanceIdType type, string value)
        {
            DataType = type;
            StringValue = value ?? "";
            if (type == InstanceIdType.NUMERIC) NumericValue = ulong.Parse(StringValue);
            HexStringValue = type == InstanceIdType.BYTES ? StringValue.ToLowerInvariant()
                : Convert.ToHexString(Encoding.UTF8.GetBytes(StringValue)).ToLowerInvariant();
        }
    }

    public class VuMarkTarget : Trackable
    {
        public string Name { get; private set; }
        public int ID { get; private set; }
        public InstanceId InstanceId { get; private set; }

        internal VuMarkTarget(string name, InstanceId instanceId)
        {
            Name = name;
            InstanceId = instanceId;
            ID = DataSetTrackable.NextId();
        }
    }
}
