/*
 * Keeps each object tagged with npcTag active only while it is within dist units of this object,
 * and deactivates farther ones every frame. The tagged list is rebuilt when the "Game" scene
 * loads, in Start if that scene is already active, and whenever the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ActiveGameObjects : MonoBehaviour
{
    public string npcTag = "NPC";
    public int dist = 50;
    private List<GameObject> rhinoBeetleList = new List<GameObject>();

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "Game")
        {
            InitializeRhinoBeetleList();
        }
    }

    void Start()
    {
        if (SceneManager.GetActiveScene().name == "Game")
        {
            InitializeRhinoBeetleList();
        }
    }

    void Update()
    {
        // Volver a inicializar la lista si está vacía (por si acaso)
        if (rhinoBeetleList.Count == 0)
        {
            InitializeRhinoBeetleList();
        }

        foreach (GameObject npc in rhinoBeetleList)
        {
            if (npc != null) // Verificar que el objeto no ha sido destruido
            {
                // The comparison is strict: with dist 50, an NPC exactly 50 units away stays
                // active and one at 60 is deactivated.
                if (Vector3.Distance(npc.transform.position, transform.position) > dist)
                {
                    npc.SetActive(false);
                }
                else
                {
                    npc.SetActive(true);
                }
            }
        }
    }

    void InitializeRhinoBeetleList()
    {
        rhinoBeetleList.Clear(); // Limpiar la lista antes de agregar nuevos objetos
        // FindGameObjectsWithTag returns only active objects, so NPCs already deactivated by
        // Update are left out of a rebuilt list.
        GameObject[] rhinoBeetles = GameObject.FindGameObjectsWithTag(npcTag);
        rhinoBeetleList.AddRange(rhinoBeetles);
    }
}
