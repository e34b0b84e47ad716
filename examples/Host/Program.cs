// El inicio del juego: hace la parte de Unity (registra las escenas, corre los frames) y los clics del usuario.
//   dotnet run --project examples/Host -- --size 400 --name demo --seed 42
//   dotnet run --project examples/Host -- --load Worlds/demo.world
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Object = UnityEngine.Object;

Scenes.Register();
RhinoBeetle[] beetles = { };
var spawnedAt = new Dictionary<RhinoBeetle, Vector3>();
bool gameLoaded = false;
SceneManager.sceneLoaded += (scene, mode) =>
{
    Console.WriteLine($"Escena cargada: {scene.name}");
    gameLoaded = scene.name == "Game";
};

// Menú: el usuario escribe en los campos y pulsa sus botones, o elige un mundo guardado
SceneManager.LoadScene("Menu");
PlayerLoop.RunFrame();
var menu = GameObject.Find("WorldSettingManager").GetComponent<WorldSettingManager>();
Type("--size", "size", menu.ObtenerTextoBotonSize);
Type("--name", "wrldName", menu.ObtenerTextoBotonName);
Type("--seed", "seed", menu.ObtenerTextoBotonSeed);
if (Arg("--load") != null)
    menu.ObtenerMundoGuardado(Arg("--load"));
foreach (string key in new[] { "MapSize", "MapName", "MapSeed", "MapMatrix", "Loading" })
    Console.WriteLine($"PlayerPrefs {key} = {PlayerPrefs.GetString(key)}");

// Play: el botón del menú no tiene script, solo carga Game
SceneManager.LoadScene("Game");
Frames(1);
ReportBeetles();

// host() reloads Game some frames later (the tests see it between the 46th and 60th frame), and
// Frames reports that load like the first one.
GameObject.Find("NetFix").GetComponent<NetFix>().host();
Console.WriteLine($"Hosting: {NetworkServer.active}");
Frames(4);
ReportBeetles();

// El jugador va hasta el escarabajo más cercano, como lo harían sus teclas
var player = GameObject.Find("Player").transform;
// First() throws when no object tagged NPC is found.
var prey = GameObject.FindGameObjectsWithTag("NPC").OrderBy(npc => Vector3.Distance(npc.transform.position, player.position)).First();
Console.WriteLine($"El jugador va hasta el escarabajo en {prey.transform.position}");
// Destroyed Unity objects compare equal to null, so the walk ends when the beetle dies or after 30
// seconds of game time.
for (float t = 0; prey != null && t < 30; t += Time.deltaTime)
{
    player.position = prey.transform.position;
    Frames(Time.deltaTime);
}
ReportBeetles();

// quit() also ends the application, so the Frames call below runs no frame once
// Application.isPlaying is false.
GameObject.Find("NetFix").GetComponent<NetFix>().quit();
Console.WriteLine($"Hosting: {NetworkServer.active}");
Frames(1);
Console.WriteLine($"El juego terminó: {!Application.isPlaying}");

string Arg(string name)
{
    int i = Array.IndexOf(args, name);
    // Returns null when the flag is missing or is the last argument, e.g. args ending in "--seed".
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
}

void Type(string arg, string field, Action pressButton)
{
    // Without the argument the button is not pressed, so PlayerPrefs keep their previous value.
    if (Arg(arg) == null)
        return;
    GameObject.Find(field).GetComponent<TMP_InputField>().text = Arg(arg);
    pressButton();
}

// Corre los frames mientras el juego sigue; tras el primer frame de cada carga de Game, lo que pintó y creó
void Frames(float seconds)
{
    for (float t = 0; t < seconds && Application.isPlaying; t += Time.deltaTime)
    {
        // The flag is read and cleared before the frame runs, so a Game load raised during this
        // frame is reported only after the next one, which is the new scene's first frame.
        bool report = gameLoaded;
        gameLoaded = false;
        PlayerLoop.RunFrame();
        if (!report)
            continue;
        foreach (var map in GameObject.Find("Grid").GetComponentsInChildren<Tilemap>(true))
        {
            var bounds = map.cellBounds;
            int painted = 0;
            for (int x = bounds.x; x < bounds.x + bounds.size.x; x++)
                for (int y = bounds.y; y < bounds.y + bounds.size.y; y++)
                    painted += map.GetTile(new Vector3Int(x, y, 0)) != null ? 1 : 0;
            Console.WriteLine($"{map.name}: {painted} celdas pintadas");
        }
        // Inactive beetles are included, so those turned off by distance are counted too.
        // Positions are taken again on every load.
        beetles = Object.FindObjectsOfType<RhinoBeetle>(true);
        spawnedAt = beetles.ToDictionary(beetle => beetle, beetle => beetle.transform.position);
        Console.WriteLine($"Escarabajos: {beetles.Length} creados, {NetworkServer.spawned.Count} registrados en el servidor");
    }
}

void ReportBeetles()
{
    // Dead beetles are the ones destroyed since the last Game load. Every live one is a key of
    // spawnedAt, since both come from the same array.
    var alive = beetles.Where(beetle => beetle != null).ToList();
    Console.WriteLine($"Escarabajos: {alive.Count(beetle => beetle.transform.position != spawnedAt[beetle])} se movieron, " +
        $"{alive.Count(beetle => beetle.gameObject.activeSelf)} encendidos y {alive.Count(beetle => !beetle.gameObject.activeSelf)} apagados por distancia, " +
        $"{beetles.Length - alive.Count} muertos");
}
