/*
 * Base for input sources: each frame a subclass supplies pointer or touch data, which is filtered,
 * raycast into the scene and published. Start removes the component when IsCorrectController
 * reports false. Update drops points over UI or hitting no collider, rewrites each remaining
 * Position from screen point to world hit point, fires InputReceived for it and keeps those points
 * in LastInput.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public abstract class BaseInputController : MonoBehaviour
{
    public InputData[] LastInput { get; private set; }

    protected Camera MainCamera;

    public class InputData
    {
        public InputData(TouchPhase phase, Vector3 position, int inputId)
        {
            Phase = phase;
            Position = position;
            InputId = inputId;
        }

        public TouchPhase Phase { get; private set; }
        public Vector3 Position { get; set; }
        public int InputId { get; private set; }
        public Transform Transform { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Phase, Position);
        }
    }

    public event System.Action<InputData> InputReceived;

    protected virtual void Start()
    {
        if (!IsCorrectController())
        {
            Destroy(this);
            return;
        }

        MainCamera = Camera.main;
    }

    protected abstract InputData[] GetInput();
    protected abstract bool IsCorrectController();

    protected virtual void Update()
    {
        var input = GetInput();
        // Null input clears LastInput, whereas input with no hits leaves an empty array.
        if (input == null)
        {
            LastInput = null;
            return;
        }

        var newInput = new List<InputData>();

        for (var i = 0; i < input.Length; i++)
        {
            var inputDatum = input[i];
            if (IsOnUiElement(inputDatum.InputId))
            {
                continue;
            }

            RaycastHit hit;
            if (!Physics.Raycast(MainCamera.ScreenPointToRay(inputDatum.Position), out hit, Mathf.Infinity))
            {
                continue;
            }

            // The InputData object is changed in place, so the array GetInput returned now holds
            // the world position too.
            inputDatum.Position = hit.point;
            inputDatum.Transform = hit.transform;
            InputReceived.SafeInvoke(inputDatum);
            newInput.Add(inputDatum);
        }

        LastInput = newInput.ToArray();
    }

    private bool IsOnUiElement(int inputId)
    {
        if (EventSystem.current == null)
        {
            return false;
        }

        // Editor and desktop use the overload without an id, which checks the mouse pointer;
        // mobile passes the touch id.
        if (Application.isEditor || !Application.isMobilePlatform)
        {
            return EventSystem.current.IsPointerOverGameObject();
        }

        return EventSystem.current.IsPointerOverGameObject(inputId);
    }
}
