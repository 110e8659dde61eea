/*
 * Holds the belt setting curValue that conveyor tiles read; setting it through OnClickBtn plays a
 * sound.
 */
using UnityEngine;

public class ConveyerControl : MonoBehaviour
{
    public int curValue;

    internal void OnClickBtn(int value)
	{
        AudioSEManager.GetInstance().OnUpdownTank();
        curValue = value;
    }
}
