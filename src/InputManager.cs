/*
 * Turns raw input from a MobileInputController into two events: InputReceived forwards every input
 * as it is, while Click reports Click, DoubleClick or Hold gestures. When
 * _specialInputDetectionTime is above zero, each Began starts a hold timer in _holdData. Each
 * Ended not already reported as a hold opens a double-click window in _inputs. Update fires Hold
 * when a timer runs out and Click when a window closes with no second release. With the time at
 * zero or below, a release is reported as a Click at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The input manager. This class manages the input, and allows for registration and callbacks for input events.
/// Every input event notifies the Instance.InputReceived event delegate, and all of the objects it is registered with
/// receives the input data. 
/// </summary>
public class InputManager : MonoSingleton<InputManager>
{
    //Input
    public event Action<BaseInputController.InputData> InputReceived;
    public event Action<ClickEventData> Click;
    private BaseInputController _controller;
    /// <summary>
    /// Keyed by input id; holds a release waiting to become a Click, or a DoubleClick if the same
    /// id is released again first.
    /// </summary>
    private readonly Dictionary<int, InputMetadata> _inputs = new Dictionary<int, InputMetadata>();

    [SerializeField] private int _maxInputCount = 1;
    public int MaxInputCount { get { return _maxInputCount; } }

    [SerializeField]
    private float _specialInputDetectionTime;

    [SerializeField]
    private bool _detectDoubleClicks;

    [SerializeField]
    private bool _detectInputHold;

    /// <summary>
    /// A hold timer for one pressed input; WasHandled records that Hold has fired.
    /// </summary>
    private class InputHoldData
    {
        public int InputId;
        public float FinishTime;
        public bool WasHandled;
        public Vector3 Position;
        public Transform Transform;

        public InputHoldData(float finishTime, int inputId, Vector3 position, Transform transform)
        {
            FinishTime = finishTime;
            InputId = inputId;
            Position = position;
            Transform = transform;
        }
    }

    private readonly List<InputHoldData> _holdData = new List<InputHoldData>();

    /// <summary>
    /// Returns the managers's single static instance.
    /// This value will be null if no instance is instantiated.
    /// </summary>
    public static InputManager Instance { get; private set; }

    /// <summary>
    /// Last known Input Data
    /// </summary>
    public BaseInputController.InputData[] LastInput { get { return _controller.LastInput; } }

    #region Init

    /// <summary>
    /// Installs a MobileInputController on this GameObject and routes its input through
    /// ControllerOnInputReceived.
    /// </summary>
    protected override void InternalInit()
    {
        Instance = this;
        _controller = gameObject.AddComponent<MobileInputController>();
        _controller.InputReceived += ControllerOnInputReceived;
    }

    protected override void InternalOnDestroy()
    {
        // Empty
    }

    #endregion

    #region Events

    private void ControllerOnInputReceived(BaseInputController.InputData inputData)
    {
        InputReceived.SafeInvoke(inputData);

        // With a detection time of 0.3 and a press at t=1.0, a hold timer ending at 1.3 is queued.
        if(_specialInputDetectionTime > 0f && inputData.Phase == TouchPhase.Began)
        {
            _holdData.Add(new InputHoldData(Time.time + _specialInputDetectionTime, inputData.InputId,
                inputData.Position, inputData.Transform));
        }
        else if (inputData.Phase == TouchPhase.Ended)
        {
            if(_specialInputDetectionTime > 0f)
            {
                // First requires a timer queued by this id's Began, so while detection is on, each
                // Ended needs an earlier Began with the same id.
                var data = _holdData.First(hold => hold.InputId == inputData.InputId);
                _holdData.Remove(data);

                // A release after Hold has fired ends here, so a long press reports only Hold.
                if (data.WasHandled)
                {
                        return;
                    }
                }

            InputMetadata metadata;
            // A first release opens a window that lasts the detection time; a release at 1.1 with
            // 0.3 gives an end time of 1.4.
            if(!_inputs.TryGetValue(inputData.InputId, out metadata))
            {
                if(_specialInputDetectionTime <= 0f)
                {
                    ClickDetected(inputData.Position, inputData.Transform, ClickEventData.ClickEventType.Click);
            }
                else
                {
                _inputs.Add(inputData.InputId, new InputMetadata(inputData, _specialInputDetectionTime));
                }
            }
            else
            {
                // A second release inside the window, say at 1.35, is a DoubleClick, and the
                // pending Click is dropped.
                ClickDetected(inputData.Position, inputData.Transform, ClickEventData.ClickEventType.DoubleClick);
                _inputs.Remove(inputData.InputId);
            }
        }
    }

    private void Update()
    {
        // Each timer fires Hold once, in the first frame where Time.time reaches FinishTime while
        // the input is still down, because Ended removes the entry.
        foreach(var data in _holdData)
        {
            if(data.WasHandled)
                continue;

            if (Time.time < data.FinishTime)
                continue;

            data.WasHandled = true;
            ClickDetected(data.Position, data.Transform, ClickEventData.ClickEventType.Hold);
        }

        // Expired ids are gathered first, since removing from _inputs while enumerating it would
        // throw.
        List<int> idsToRemove = null;
        foreach (var keyValuePair in _inputs)
        {
            var value = keyValuePair.Value;
            if (value == null)
                continue;

            // A window that passes its end time, such as 1.4, with no second release becomes a
            // single Click.
            if (value.HandleEndTime != null && value.HandleEndTime <= (double)Time.time)
            {
                ClickDetected(value.Position, value.Transform, ClickEventData.ClickEventType.Click);

                if (idsToRemove == null)
                    idsToRemove = new List<int>();

                idsToRemove.Add(keyValuePair.Key);
            }
        }

        if(idsToRemove == null)
            return;

        foreach (var id in idsToRemove)
        {
            _inputs.Remove(id);
        }
    }

    private class InputMetadata
    {
        /// <summary>
        /// Left null when doubleClickTime is zero or below, and Update then never expires the
        /// entry.
        /// </summary>
        public readonly float? HandleEndTime;
        public readonly Vector3 Position;
        public Transform Transform { get; private set; }

        public InputMetadata(BaseInputController.InputData data, float doubleClickTime)
        {
            if (doubleClickTime > 0f)
            {
                HandleEndTime = Time.time + doubleClickTime;
            }

            Position = data.Position;
            Transform = data.Transform;
        }
    }

    public class ClickEventData
    {
        public enum ClickEventType
        {
            Click, DoubleClick, Hold
        }

        public ClickEventData(ClickEventType type, Vector3 position, Transform transform)
        {
            Type = type;
            Position = position;
            Transform = transform;
        }

        public ClickEventType Type { get; private set; }
        public Vector3 Position { get; private set; }
        public Transform Transform { get; private set; }
    }

    private void ClickDetected(Vector3 position, Transform transform, ClickEventData.ClickEventType type)
    {
        Debug.Log("Got click: " + type);
        Click.SafeInvoke(new ClickEventData(type, position, transform));
    }

    #endregion
}
