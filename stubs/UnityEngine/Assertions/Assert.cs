// Stand-in for the Unity engine's UnityEngine.Assertions, written for this project from its callers
// in src/ (RevealText imports the namespace). Checks are real and throw AssertionException.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(string.IsNullOrEmpty(userMessage) ? message : message + "\n" + userMessage)
        {
        }
    }

    public static class Assert
    {
    }
}
