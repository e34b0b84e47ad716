using UnityEngine;
using Mirror;

public class CustomNetworkManager : NetworkManager
{
    // Detiene el host que se inició y cierra el juego
    public void QuitGame()
    {
        StopHost();
        Application.Quit();
    }
}
