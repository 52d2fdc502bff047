// Stands in for uPLibrary.Networking.M2Mqtt.Messages of the M2Mqtt library: the QoS level and the received-message event data.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>What all MQTT messages share; here its QoS level.</summary>
    public abstract class MqttMsgBase
    {
        /// <summary>QoS 2: delivered exactly once (PUBLISH, PUBREC, PUBREL, PUBCOMP).</summary>
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }

    /// <summary>A PUBLISH the broker delivered on a subscribed topic.</summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        /// <summary>The payload.</summary>
        public byte[] Message { get; }
    }
}
