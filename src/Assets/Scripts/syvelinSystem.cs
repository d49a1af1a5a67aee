/*
 * Static read-only pass-throughs to the screen size and touch support that Screen and Input
 * report.
 */
using UnityEngine;

public class syvelinSystem
{
	public static int width { get { return Screen.width; } }
	public static int height { get { return Screen.height; } }
	public static bool isTouch { get { return Input.touchSupported; } }
}
