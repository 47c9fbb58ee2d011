using UnityEngine;

/// <summary>
/// All the logic here in the partial classes of Main can be called both runtime and before coding in editor.
/// To do that in "Before coding" case you need to check "All editor scripts active" flag of
/// ProceduralGrass_Editor.
/// </summary>
public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Returns vehicle input data vector
    /// </summary>
    public static Vector3 GetCarInputData()
    {
        //Gas and brake with WS arrow keys
        float v = Input.GetAxis("Vertical");
        //Steer with AD arrow keys
        float h = Input.GetAxis("Horizontal");
        //If no keys are pressed, use touch buttons
        float hCompliant = 0;
        float vCompliant = 0;
        float bCompliant = 0;

        if (h != 0 || v != 0)
        {
            hCompliant = Helpers.sgnExtended(h);
            vCompliant =  Mathf.Clamp(Helpers.sgnExtended(v), 0, 1);
            bCompliant = -1 * Mathf.Clamp(Helpers.sgnExtended(v), -1, 0);
        }
        else
        {
            Vector2 hv = TouchControl.GetHVBasedOnTouch(false);
            hCompliant = hv.x;
            vCompliant =  Mathf.Clamp(hv.y, 0, 1);
            bCompliant = -1 * Mathf.Clamp(hv.y, -1, 0);
        }

        return new Vector3(hCompliant, vCompliant, bCompliant);
    }
}
