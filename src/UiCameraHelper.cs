/*
 * Holds a single static camera reference that any code can read or set through s_uiCamera.
 */
using UnityEngine;

public class UiCameraHelper
{
	public static Camera s_uiCamera;
}
