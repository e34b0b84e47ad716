using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

// El estado del motor es estático
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // El tilemap de cada bioma, como lo pinta LazyFloodFill
    static readonly string[] BiomeTilemaps = { "WaterMap", "WaterMap", "PlainMap", "DesertMap", "SnowMap", "DarkPlainsMap", "SwampMap" };

    /// <summary>
    /// xUnit builds a new instance for every test, so this also restores the Game builder that a
    /// test replaces.
    /// </summary>
    public GameTests() => Scenes.Register();

    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    static Tilemap[] Land => Scenes.Land.Select(Find<Tilemap>).ToArray();

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    // El usuario en el menú, luego Play; el primer frame de Game pinta el mundo y crea los escarabajos
    static void StartGame(string seed, string savedWorld = null)
    {
        SceneManager.LoadScene("Menu");
        var menu = Find<WorldSettingManager>("WorldSettingManager");
        Find<TMP_InputField>("size").text = "400";
        Find<TMP_InputField>("wrldName").text = "prueba";
        Find<TMP_InputField>("seed").text = seed;
        menu.ObtenerTextoBotonSize();
        menu.ObtenerTextoBotonName();
        menu.ObtenerTextoBotonSeed();
        if (savedWorld != null)
            menu.ObtenerMundoGuardado(savedWorld);
        SceneManager.LoadScene("Game");
        PlayerLoop.RunFrame();
    }

    static void AssertPainted(string map)
    {
        // Row i is x and column j is y, and the grid must be square. In a 400-row file, "3" at row
        // 10, column 5 needs a DesertMap tile at (10, 5).
        string[] rows = map.Split('\n');
        Assert.True(rows.Length >= 400);
        var tilemaps = BiomeTilemaps.Select(Find<Tilemap>).ToArray();
        for (int i = 0; i < rows.Length; i++)
        {
            string[] biomes = rows[i].Split(',');
            Assert.Equal(rows.Length, biomes.Length);
            for (int j = 0; j < biomes.Length; j++)
                Assert.NotNull(tilemaps[int.Parse(biomes[j])].GetTile(new Vector3Int(i, j, 0)));
        }
    }

    [Fact]
    public void MenuStoresWhatItsButtonsRead()
    {
        SceneManager.LoadScene("Menu");
        PlayerLoop.RunFrame();
        var menu = Find<WorldSettingManager>("WorldSettingManager");
        var seed = Find<TMP_InputField>("seed");
        // After one frame the seed field holds a number from 0 to 9999.
        Assert.InRange(int.Parse(seed.text), 0, 9999);
        Find<TMP_InputField>("size").text = "500";
        Find<TMP_InputField>("wrldName").text = "prueba";
        menu.ObtenerTextoBotonSize();
        menu.ObtenerTextoBotonName();
        menu.ObtenerTextoBotonSeed();
        Assert.Equal(("500", "prueba", seed.text), (PlayerPrefs.GetString("MapSize"), PlayerPrefs.GetString("MapName"), PlayerPrefs.GetString("MapSeed")));

        // After a saved world is chosen, the name button no longer changes MapName.
        menu.ObtenerMundoGuardado("Worlds/guardado.world");
        Find<TMP_InputField>("wrldName").text = "otro";
        menu.ObtenerTextoBotonName();
        Assert.Equal(("prueba", "Worlds/guardado.world", "true"), (PlayerPrefs.GetString("MapName"), PlayerPrefs.GetString("MapMatrix"), PlayerPrefs.GetString("Loading")));
    }

    [Fact]
    public void HostRestartsTheSceneAndQuitStopsIt()
    {
        SceneManager.scenesInBuild["Red"] = () =>
        {
            new GameObject("NetworkManager").AddComponent<CustomNetworkManager>();
            new GameObject("NetFix").AddComponent<NetFix>();
        };
        SceneManager.LoadScene("Red");
        PlayerLoop.RunFrame();
        int loads = 0;
        void Loaded(Scene scene, LoadSceneMode mode) => loads += scene.name == "Red" ? 1 : 0;
        SceneManager.sceneLoaded += Loaded;
        Find<NetFix>("NetFix").host();
        Assert.True(NetworkServer.active);
        // The host reload must not come before frame 46 and must have come by frame 60.
        Frames(45);
        Assert.Equal(0, loads);
        Frames(15);
        SceneManager.sceneLoaded -= Loaded;
        Assert.Equal(1, loads);

        Find<NetFix>("NetFix").quit();
        Assert.False(NetworkServer.active);
        Assert.False(Application.isPlaying);
    }

    [Fact]
    public void OneSeedGivesOneWorldFileAndItIsPainted()
    {
        string path = Path.Combine(Application.dataPath, "Worlds", "prueba.world");
        StartGame("42");
        string first = File.ReadAllText(path);
        // Generation depends only on the seed, so the second file must match the first byte for
        // byte.
        StartGame("42");
        Assert.Equal(first, File.ReadAllText(path));
        AssertPainted(first);
        foreach (string nature in new[] { "Nature", "NatureNotCollider", "NatureNotColliderUp" })
            Assert.NotEqual(default, Find<Tilemap>(nature).cellBounds);

        // Con el índice por defecto del script (1) los biomas también se extienden desde sus semillas
        var game = SceneManager.scenesInBuild["Game"];
        // Wraps the registered builder. The constructor restores it for the next test.
        SceneManager.scenesInBuild["Game"] = () =>
        {
            game();
            Scenes.Set(Find<LazyFloodFill>("LazyFloodFill"), "indiceDeProb", 1);
        };
        StartGame("3");
        Assert.True(File.ReadAllText(path).Split(',', '\n').Count(biome => biome != "0") > 1000);
    }

    [Fact]
    public void SavedWorldIsReadAndPaintedAsItSays()
    {
        // Una franja de cada bioma
        string map = string.Join("\n", Enumerable.Range(0, 400).Select(i => string.Join(",", Enumerable.Repeat(i / 58, 400))));
        string path = Path.Combine(Path.GetTempPath(), "guardado.world");
        File.WriteAllText(path, map);
        StartGame("1", path);
        AssertPainted(map);
        // Reading the saved world resets Loading to "false".
        Assert.Equal("false", PlayerPrefs.GetString("Loading"));
    }

    [Fact]
    public void SpawnedBeetlesAreRegisteredOnlyWhileHosting()
    {
        StartGame("3");
        Assert.NotEmpty(Object.FindObjectsOfType<RhinoBeetle>(true));
        Assert.Empty(NetworkServer.spawned);

        // The host is started first and Game is loaded again, so this spawn runs while the server
        // is active.
        Find<CustomNetworkManager>("NetworkManager").StartHost();
        SceneManager.LoadScene("Game");
        PlayerLoop.RunFrame();
        var beetles = Object.FindObjectsOfType<RhinoBeetle>(true).Select(beetle => beetle.gameObject).ToList();
        Assert.Equal(beetles, NetworkServer.spawned);
        var land = Land;
        Assert.All(beetles, beetle => Assert.Contains(land, map => map.GetTile(map.WorldToCell(beetle.transform.position)) != null));

        // Una segunda llamada crea tantos como la primera, no cien veces menos
        int count = NetworkServer.spawned.Count;
        Find<SpawnManager>("SpawnManager").SpawnObjects();
        // A second call must add between half and twice the first count.
        Assert.InRange(NetworkServer.spawned.Count - count, count / 2, count * 2);
        Find<CustomNetworkManager>("NetworkManager").StopHost();
    }

    [Fact]
    public void BeetleWalksOnItsTilemapsStopsAtObstaclesAndDiesOnThePlayer()
    {
        StartGame("5");
        var player = GameObject.Find("Player").transform;
        var beetle = GameObject.FindGameObjectsWithTag("NPC").OrderBy(npc => Vector3.Distance(npc.transform.position, player.position)).First().transform;
        var land = Land;
        var cell = land[0].WorldToCell(beetle.position);
        void Paint(int radius)
        {
            foreach (var map in land)
            {
                // Every land map is cleared and then painted with a square of side 2 * radius + 1:
                // one cell for 0, 41 by 41 for 20.
                map.ClearAllTiles();
                for (int x = -radius; x <= radius; x++)
                    for (int y = -radius; y <= radius; y++)
                        map.SetTile(new Vector3Int(cell.x + x, cell.y + y, 0), new TileBase());
            }
        }

        // Con una sola celda pintada no sale de ella, y voltea su escala con la dirección
        Paint(0);
        var scales = new HashSet<float>();
        for (int i = 0; i < 100; i++)
        {
            float x = beetle.position.x;
            PlayerLoop.RunFrame();
            Assert.Equal(cell, land[0].WorldToCell(beetle.position));
            if (beetle.position.x != x)
                Assert.Equal(beetle.position.x < x ? -1 : 1, beetle.localScale.x);
            scales.Add(beetle.localScale.x);
        }
        Assert.Equal(2, scales.Count);

        // Un obstáculo siempre delante no le deja avanzar
        Paint(20);
        var rock = new GameObject("Roca") { tag = "Obstacle" };
        rock.AddComponent<Collider2D>();
        var start = beetle.position;
        for (int i = 0; i < 50; i++)
        {
            // The rock is put on the beetle before every frame, so it is always in its way.
            rock.transform.position = beetle.position;
            PlayerLoop.RunFrame();
        }
        Assert.InRange(Vector3.Distance(start, beetle.position), 0, 1);
        Object.Destroy(rock);

        var animator = beetle.GetComponent<Animator>();
        player.position = beetle.position;
        // Death must be set within 50 frames. The beetle must still exist 45 frames later and be
        // destroyed 10 frames after that.
        for (int i = 0; i < 50 && !animator.GetBool("Death"); i++)
            PlayerLoop.RunFrame();
        Assert.True(animator.GetBool("Death"));
        Frames(45);
        Assert.False(beetle == null);
        Frames(10);
        Assert.True(beetle == null);
    }

    [Fact]
    public void BeetlesFarFromThePlayerAreOffUntilItComesNear()
    {
        StartGame("9");
        var player = Find<ActiveGameObjects>("Player");
        void AssertCulled()
        {
            foreach (var beetle in Object.FindObjectsOfType<RhinoBeetle>(true))
                Assert.Equal(Vector3.Distance(beetle.transform.position, player.transform.position) <= player.dist, beetle.gameObject.activeSelf);
        }
        AssertCulled();

        // Uno destruido cerca del jugador no vuelve a encenderse
        var near = GameObject.FindGameObjectsWithTag("NPC")[0];
        Object.Destroy(near);
        PlayerLoop.RunFrame();
        Assert.False(near.activeSelf);

        var far = Object.FindObjectsOfType<RhinoBeetle>(true).First(beetle => !beetle.gameObject.activeSelf);
        player.transform.position = far.transform.position;
        PlayerLoop.RunFrame();
        Assert.True(far.gameObject.activeSelf);
        AssertCulled();
    }
}
