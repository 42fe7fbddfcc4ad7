// Stand-in for PlayMaker (HutongGames.PlayMaker): FSM components with named typed variables, global variables and recorded remote events.
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker
{
    public enum VariableType { Float, Int, Bool, GameObject, String, Vector2, Vector3, Color, Rect, Material, Texture, Quaternion, Object, Array, Enum }

    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public abstract VariableType VariableType { get; }
        public abstract object RawValue { get; set; }
    }

    public abstract class FsmVar<T> : NamedVariable
    {
        public T Value { get; set; }
        public override object RawValue { get { return Value; } set { Value = (T)value; } }
    }

    public class FsmFloat : FsmVar<float> { public override VariableType VariableType { get { return VariableType.Float; } } }
    public class FsmInt : FsmVar<int> { public override VariableType VariableType { get { return VariableType.Int; } } }
    public class FsmBool : FsmVar<bool> { public override VariableType VariableType { get { return VariableType.Bool; } } }
    public class FsmString : FsmVar<string> { public override VariableType VariableType { get { return VariableType.String; } } }
    public class FsmColor : FsmVar<Color> { public override VariableType VariableType { get { return VariableType.Color; } } }
    public class FsmVector2 : FsmVar<Vector2> { public override VariableType VariableType { get { return VariableType.Vector2; } } }
    public class FsmVector3 : FsmVar<Vector3> { public override VariableType VariableType { get { return VariableType.Vector3; } } }
    public class FsmGameObject : FsmVar<GameObject> { public override VariableType VariableType { get { return VariableType.GameObject; } } }

    public class FsmEnum : NamedVariable
    {
        public Type EnumType { get; set; }
        public Enum Value { get; set; }
        public override VariableType VariableType { get { return VariableType.Enum; } }
        public override object RawValue { get { return Value; } set { Value = (Enum)value; if (value != null) EnumType = value.GetType(); } }
    }

    public class FsmVariables
    {
        public static readonly FsmVariables GlobalVariables = new FsmVariables();

        private readonly List<NamedVariable> _vars = new List<NamedVariable>();

        public NamedVariable[] GetAllNamedVariables() { return _vars.ToArray(); }

        private T Get<T>(string name) where T : NamedVariable, new()
        {
            foreach (var v in _vars) if (v.Name == name && v is T) return (T)v;
            var nv = new T { Name = name };
            _vars.Add(nv);
            return nv;
        }

        public FsmColor GetFsmColor(string name) { return Get<FsmColor>(name); }
        public FsmVector3 GetFsmVector3(string name) { return Get<FsmVector3>(name); }
    }

    public class FsmEventData
    {
        public string StringData;
    }

    public class Fsm
    {
        public static FsmEventData EventData = new FsmEventData();
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    public class EventRecord
    {
        public string eventName, data;
    }

    public string FsmName = "FSM";
    public readonly FsmVariables FsmVariables = new FsmVariables();
    public readonly List<EventRecord> receivedEvents = new List<EventRecord>();

    /// <summary>
    /// Unlike PlayMaker, where the FSM handles a sent event by following its state transitions,
    /// this component has no states: the event is only added to receivedEvents and logged.
    /// </summary>
    public void SendRemoteFsmEvent(string eventName)
    {
        receivedEvents.Add(new EventRecord { eventName = eventName });
        Debug.Log("[PlayMaker] " + name + "/" + FsmName + " event " + eventName);
    }

    public void SendRemoteFsmEventWithData(string eventName, string eventData)
    {
        Fsm.EventData = new FsmEventData { StringData = eventData };
        receivedEvents.Add(new EventRecord { eventName = eventName, data = eventData });
        Debug.Log("[PlayMaker] " + name + "/" + FsmName + " event " + eventName + " data " + eventData);
    }
}
