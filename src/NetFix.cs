/*
 * Starts a host through the scene's CustomNetworkManager and reloads the active scene one second
 * later; quit forwards to the manager's QuitGame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NetFix : MonoBehaviour
{
    GameObject networkManager;

    private void Start()
    {
        // Looked up by name once, so host and quit depend on a "NetworkManager" object existing
        // when Start ran.
        networkManager = GameObject.Find("NetworkManager");
    }

    public void host()
    {
        networkManager.GetComponent<CustomNetworkManager>().StartHost();
        Invoke("RestartScene", 1);
    }

    public void quit()
    {
        networkManager.GetComponent<CustomNetworkManager>().QuitGame();
    }

    private void RestartScene()
    {
        // Suscribir el evento de carga de escena
        SceneManager.sceneLoaded += OnSceneLoaded;
        
        // Cargar la misma escena
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Desuscribir el evento
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
