/*
 * Component holding a public token string and an error message.
 */
using System.Net.Http;
using UnityEngine;
using UnityEngine.Networking;

public class FacebookServices : MonoBehaviour
{
    public string Token;
    // Error message
    public string Error;

}
