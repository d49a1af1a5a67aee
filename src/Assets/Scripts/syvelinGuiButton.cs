/*
 * A component with no members of its own; the toolkit scene uses it to reach the button's
 * GameObject.
 */
using UnityEngine;

public class syvelinGuiButton : MonoBehaviour
{
}
