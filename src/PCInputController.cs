/*
 * Emulates a single touch with id 0 from the left mouse button. Release maps to Ended, press to
 * Began, and a held button to Moved or Stationary, and null is returned when the button is idle.
 */
using UnityEngine;

public class PCInputController : BaseInputController
{
    private Vector3 _previousPosition;

    protected override InputData[] GetInput()
    {
        if(Input.GetMouseButtonUp(0))
        {
            return new[] {new InputData (TouchPhase.Ended, Input.mousePosition, 0)};
        }
        else if(Input.GetMouseButtonDown(0))
        {
            var data = new []{
                new InputData(TouchPhase.Began, Input.mousePosition, 0)
            };

            // The press position is stored so the next held frame can tell whether the mouse
            // moved.
            _previousPosition = Input.mousePosition;

            return data;
        }
        else if(Input.GetMouseButton(0))
        {
            var position = Input.mousePosition;
            // A held button whose position equals the last frame's is Stationary; any change is
            // Moved.
            var data = new []{
                new InputData (position == _previousPosition ? TouchPhase.Stationary : TouchPhase.Moved, position, 0)
            };

            _previousPosition = position;

            return data;
        }
        return null;
    }

    protected override bool IsCorrectController()
    {
        return false;
    }
}
