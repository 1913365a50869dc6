// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode. The console runner sets the pointer and key
// before each frame it runs.

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Touch[] current = new Touch[0];
        static Vector3 mouse;
        static bool mouseDown;
        static KeyCode key;

        // Console runner: the pointer (one finger, also the mouse) for the coming frame; the delta is from the last position.
        public static void SetPointer(Vector2 position, TouchPhase phase)
        {
            current = new[] { new Touch { position = position, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : position - (Vector2)mouse, phase = phase } };
            mouse = position;
            mouseDown = phase == TouchPhase.Began;
        }
        public static void ClearPointer() { current = new Touch[0]; mouseDown = false; }
        // Console runner: the key pressed in the coming frame (KeyCode.None for none).
        public static void SetKeyDown(KeyCode keyCode) { key = keyCode; }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get { return mouse; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode keyCode) { return keyCode != KeyCode.None && key == keyCode; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal") return key == KeyCode.RightArrow || key == KeyCode.D ? 1f : key == KeyCode.LeftArrow || key == KeyCode.A ? -1f : 0f;
            if (axisName == "Vertical") return key == KeyCode.UpArrow || key == KeyCode.W ? 1f : key == KeyCode.DownArrow || key == KeyCode.S ? -1f : 0f;
            return 0f;
        }
    }
}
