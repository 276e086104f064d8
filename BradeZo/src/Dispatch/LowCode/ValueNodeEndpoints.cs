/*
 * Typed endpoints that carry values between low-code nodes: a single-value input, a list input
 * that gathers sender/value pairs, and a single-value output. Each Value setter raises a change
 * through OnNotifyChanged, mirrors the value into CurValue, and refreshes the preview only while
 * the low-code tab is the active tab. Conversion hands non-null values to Assist.ConvertTo and
 * accepts null only when the target is object. Inputs accept an output of the same T, any output
 * when T is object, and otherwise let Assist.TypeCheck decide from the output's first generic
 * argument.
 */
using System;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.StateMachineNode;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Model;

namespace BradeZo.Dispatch.LowCode
{
    public class ValueNodeInput<T> : InputEndpoint
    {
        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                // ValueSender is passed as the sender; the field is then assigned again, so _value
                // ends as the new value whatever OnNotifyChanged did with it.
                this.OnNotifyChanged(ref _value, ValueSender, value, "Value");
                _value = value;
                CurValue = _value;
                // The preview follows the tab check; RefreshValuePreview refreshes it regardless
                // of the active tab.
                if (BradeZo.Model.Global.Instance.ActiveTabName == "Tab_LowCode")
                    EndpointToolkit.GetValuePreview<T>(this);
            }
        }

        /// <summary>
        /// For null, a target of typeof(object) gives _out = null and true, while typeof(int) or a
        /// null target gives false and leaves _out untouched.
        /// </summary>
        public override bool ConvertTo(object value, Type target, ref object _out)
        {
            if (value == null)
            {
                if (target != null && target == typeof(object))
                {
                    _out = null;
                    return true;
                }
                else return false;
            }
            else
            {
                var selfType = value.GetType();
                return Assist.ConvertTo<T>(target, selfType, value, ref _out);
            }
        }

        /// <summary>
        /// For example, a ValueNodeInput&lt;double&gt; offered a ValueNodeOutput&lt;int&gt; fails
        /// the first test and T is not object, so Assist.TypeCheck&lt;double&gt;(int, double)
        /// decides.
        /// </summary>
        public override bool TypeValidCheck(Endpoint output)
        {
            if (output is ValueNodeOutput<T> valueOut)
                return true;
            else
            {
                var myType = (typeof(T));
                if (myType == typeof(object)) return true;
                var curType = output.GetType();
                var outType = curType.GenericTypeArguments[0];
                return Assist.TypeCheck<T>(outType, myType);
            }
        }

        public override void RefreshValuePreview()
        {
            EndpointToolkit.GetValuePreview<T>(this);
        }

        /// <summary>
        /// Goes through the Value setter, so it notifies and previews like a normal set; a null val
        /// throws on the cast when T is a value type.
        /// </summary>
        public override Action<Endpoint, object> SetValueFast { get; set; } = (Endpoint input, object val) =>
        {
            ((ValueNodeInput<T>)input).Value = (T)val;
        };
    }

    /// <summary>
    /// Value holds (sender, value) tuples; the helpers below lock lockValue around every read or
    /// change of the list.
    /// </summary>
    public class ValueNodeInputList<T> : InputEndpoint
    {
        public override int MaxListCount { get; set; } = 256;

        private IList<Tuple<object, T>> _value = new List<Tuple<object, T>>();

        private readonly object lockValue = new object();

        public IList<Tuple<object, T>> Value
        {
            get => _value;
            set
            {
                // A null sender is passed, and CurValue receives the list object itself rather
                // than one element.
                this.OnNotifyChanged(ref _value, null, value, "Value");
                CurValue = value;
                if (BradeZo.Model.Global.Instance.ActiveTabName == "Tab_LowCode")
                    EndpointToolkit.GetValuePreview<T>(this);
            }
        }

        public ValueNodeInputList() : base()
        {
            IsList = true;
        }


        /// <summary>
        /// The list is enumerated directly under the lock, so the action must not add or remove
        /// items, or the enumeration throws InvalidOperationException.
        /// </summary>
        public void SafetyForeach(Action<Tuple<object, T>> action)
        {
            lock (lockValue)
            {
                foreach (var i in Value)
                {
                    action(i);
                }
            }
        }

        /// <summary>
        /// None of the add, remove or clear helpers raise a change; call NotifyChangedTrigger
        /// afterwards to publish the edit.
        /// </summary>
        public void ValueAdd(object sender, T value)
        {
            lock (lockValue)
            {
                Value.Add(new Tuple<object, T>(sender, value));
            }
        }
        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public void ValueRemoveAt(int idx)
        {
            lock (lockValue)
            {
                Value.RemoveAt(idx);
            }
        }
        public void ValueRemove(T value)
        {
            lock (lockValue)
            {
                // Matches by reference identity (by value equality when T is a value type) and
                // removes only the first match. With no match,
                // null is passed to Remove and the list stays unchanged.
                var tmp = Value.Where(x => typeof(T).IsValueType
                    ? EqualityComparer<T>.Default.Equals(x.Item2, value)
                    : (object)x.Item2 == (object)value).FirstOrDefault();
                Value.Remove(tmp);
            }
        }
        public void ValueClear()
        {
            lock (lockValue)
            {
                Value.Clear();
            }
        }
        public int GetListCount()
        {
            lock (lockValue)
            {
                return Value.Count;
            }
        }
        /// <summary>
        /// Raises the Value change again with the same list instance, so listeners see edits made
        /// in place.
        /// </summary>
        public void NotifyChangedTrigger()
        {
            lock (lockValue)
            {
                OnNotifyChanged(Value, null, "Value");
            }
        }

        public override bool ConvertTo(object value, Type target, ref object _out)
        {
            if (value == null)
            {
                if (target != null && target == typeof(object))
                {
                    _out = null;
                    return true;
                }
                else return false;
            }
            else
            {
                var selfType = value.GetType();
                return Assist.ConvertTo<T>(target, selfType, value, ref _out);
            }
        }

        public override bool TypeValidCheck(Endpoint output)
        {
            if (output is ValueNodeOutput<T> valueOut)
                return true;
            else
            {
                var myType = (typeof(T));
                if (myType == typeof(object)) return true;
                var curType = output.GetType();
                var outType = curType.GenericTypeArguments[0];
                return Assist.TypeCheck<T>(outType, myType);
            }
        }
        public override void RefreshValuePreview()
        {
            EndpointToolkit.GetValuePreview<T>(this);
        }
    }

    /// <summary>
    /// Unlike the inputs, the output sends itself as the sender and records the previous value
    /// first. Setting 3 and then 5 leaves PrevValue 3 and CurValue 5.
    /// </summary>
    public class ValueNodeOutput<T> : OutputEndpoint
    {
        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                PrevValue = CurValue;
                this.OnNotifyChanged(ref _value, this, value, "Value");
                _value = value;
                CurValue = _value;
                if (BradeZo.Model.Global.Instance.ActiveTabName == "Tab_LowCode")
                    EndpointToolkit.GetValuePreview<T>(this);
            }
        }
        public override bool ConvertTo(object value, Type target, ref object _out)
        {
            if (value == null)
            {
                if (target != null && target == typeof(object))
                {
                    _out = null;
                    return true;
                }
                else return false;
            }
            else
            {
                var selfType = value.GetType();
                return Assist.ConvertTo<T>(target, selfType, value, ref _out);
            }
        }

        public override void RefreshValuePreview()
        {
            EndpointToolkit.GetValuePreview<T>(this);
        }

        /// <summary>
        /// Casts both arguments and uses the Value setter, so PrevValue, notification and preview
        /// all apply.
        /// </summary>
        public override Action<Endpoint, object> SetValueFast { get; set; } = (Endpoint output, object val) =>
        {
            ((ValueNodeOutput<T>)output).Value = (T)val;
        };
    }
}
