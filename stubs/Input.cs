// A stand-in of the Unity engine's input system and scene manager, not Unity itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction : IDisposable
    {
        static readonly List<InputAction> enabledActions = new();
        readonly string binding;

        public InputAction(string name = null, string binding = null) => this.binding = binding;

        public event Action<CallbackContext> performed;
        public void Enable() { if (!enabledActions.Contains(this)) enabledActions.Add(this); }
        public void Disable() => enabledActions.Remove(this);
        public void Dispose() => Disable();

        /// <summary>A key press: performed on every enabled action bound to that path.</summary>
        internal static void Press(string path)
        {
            foreach (var action in enabledActions.ToArray())
                if (action.binding == path) action.performed?.Invoke(new CallbackContext());
        }

        public struct CallbackContext { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Scenes are not written: a loaded scene other than the level's is empty.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new() { name = Engine.activeScene };
        public static void LoadSceneAsync(string sceneName) => Engine.LoadScene(sceneName, null);
    }
}
