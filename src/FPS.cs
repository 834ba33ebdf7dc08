/*
 * Declares an empty MonoBehaviour named FPS with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
}
