/*
 * Turns every current touch into an InputData carrying its phase, position and finger id. It
 * returns null rather than an empty array when there are no touches.
 */
using UnityEngine;

public class MobileInputController : BaseInputController
{
    protected override InputData[] GetInput()
    {
        if (Input.touchCount == 0)
        {
            return null;
        }

        var data = new InputData[Input.touchCount];
        for(int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            data[i] = new InputData(touch.phase, touch.position, touch.fingerId);
        }

        return data;
    }

    protected override bool IsCorrectController()
    {
        return true;
    }
}
