/*
 * Plain data types that describe a device's controls and the timestamped input events it reports,
 * each naming its device and control by string ID.
 */
using System;

namespace ZalnoNia.DeviceInput
{
    public enum DeviceControlType
    {
        Button,
        Axis,
        Unknown,
        AbsoluteAxis,
        RelativeEncoder
    }
    public class DeviceControlInfo
    {
        public string ControlId { get; set; }
        public string DisplayName { get; set; }
        public DeviceControlType Type { get; set; }
    }

    public enum DeviceInputEventType
    {
        ButtonDown,
        ButtonUp,
        AxisMove,
        UnboundControl,
        AbsoluteValue,
        RelativeTicks
    }
    public class DeviceInputEvent
    {
        public string DeviceId { get; set; }
        public string ControlId { get; set; }
        public DeviceInputEventType Type { get; set; }
        /// <summary>
        /// A single double carries the reading for every event type.
        /// </summary>
        public double Value { get; set; }
        public long TimestampTicks { get; set; }
    }
}
