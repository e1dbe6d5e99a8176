using UnityEngine;

// Held by a level scene: shows the scene's prestige control once prestige is reached.
public class PrestigeSetter : MonoBehaviour {

    public GameObject PrestigeControl;

    public void TurnOnPrestige()
    {
        PrestigeControl.SetActive(true);
    }
}
