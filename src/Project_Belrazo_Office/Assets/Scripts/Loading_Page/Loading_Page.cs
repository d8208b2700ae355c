/*
 * Declares an empty MonoBehaviour that adds no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading_Page : MonoBehaviour
{
    

}
