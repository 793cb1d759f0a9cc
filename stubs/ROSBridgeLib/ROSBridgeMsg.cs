// Replacement for ROSBridgeLib's bases: the message (with the rosbridge ops), subscriber, publisher.
using System.Globalization;
using System.Text;
using SimpleJSON;

/// <summary>
/// Base of every message; also builds the bridge's advertise, subscribe and publish ops. It sits
/// in the global namespace: callers name it without importing ROSBridgeLib.
/// </summary>
public class ROSBridgeMsg
{
    /// <summary>The message as the bridge's JSON.</summary>
    public virtual string ToYAMLString() => "{}";

    public override string ToString() => GetType().Name + " " + ToYAMLString();

    public static string Advertise(string topic, string type) => Obj("op", Q("advertise"), "topic", Q(topic), "type", Q(type));

    public static string Subscribe(string topic, string type) => Obj("op", Q("subscribe"), "topic", Q(topic), "type", Q(type));

    /// <summary>The publish op carrying msg, the JSON of a message.</summary>
    public static string Publish(string topic, string msg) => Obj("op", Q("publish"), "topic", Q(topic), "msg", msg);

    /// <summary>A JSON object from alternating keys and values that are already JSON.</summary>
    protected static string Obj(params string[] pairs)
    {
        var sb = new StringBuilder("{");
        for (int i = 0; i < pairs.Length; i += 2)
        {
            sb.Append(i > 0 ? ", " : "").Append(Q(pairs[i])).Append(": ").Append(pairs[i + 1]);
        }
        return sb.Append('}').ToString();
    }

    /// <summary>A JSON string literal.</summary>
    protected static string Q(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>A JSON number, in invariant culture.</summary>
    protected static string N(float f) => f.ToString("R", CultureInfo.InvariantCulture);
}

namespace ROSBridgeLib
{
    /// <summary>
    /// Base of a subscriber, whose subclass hides these statics with `new`. ParseMessage runs off
    /// the main thread, CallBack on it.
    /// </summary>
    public class ROSBridgeSubscriber
    {
        public static string GetMessageTopic() => null;

        public static string GetMessageType() => null;

        public static ROSBridgeMsg ParseMessage(JSONNode msg) => null;

        public static void CallBack(ROSBridgeMsg msg)
        {
        }
    }

    /// <summary>Base of a publisher, whose subclass hides the topic and type statics with `new`.</summary>
    public class ROSBridgePublisher
    {
        public static string GetMessageTopic() => null;

        public static string GetMessageType() => null;
    }
}
