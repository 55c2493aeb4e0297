/*
 * Declares an empty Unity component with no fields, methods or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class Webcam : MonoBehaviour
{
}
