/*
 * Spins the object about Z at RotationVelocity degrees per second; because of the minus sign,
 * positive speeds turn it clockwise, so 180 makes half a turn per second.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
    private void Update()
    {
        transform.Rotate(0, 0, -RotationVelocity * Time.deltaTime);
    }

    #region field
    /// <summary>
    /// 回転速度
    /// </summary>
    public float RotationVelocity = 180;
    #endregion
}
