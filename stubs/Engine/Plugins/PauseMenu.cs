// Stand-in for the Standard Assets sample PauseMenu: turning the menu off is inert.
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public void MenuOff() { }
}
