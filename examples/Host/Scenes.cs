// Lo que guardan las escenas del juego en Unity: los objetos de cada una y los valores de su inspector.
// Los campos privados con [SerializeField] se asignan por reflexión, como lo hace Unity al cargar la escena.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public static class Scenes
{
    public static readonly string[] Tilemaps =
    {
        "SwampMap", "PlainMap", "DesertMap", "DarkPlainsMap", "SnowMap", "WaterMap", "Nature", "NatureNotCollider", "NatureNotColliderUp"
    };

    // Los biomas de tierra: ahí aparecen y caminan los escarabajos
    public static readonly string[] Land = { "SwampMap", "PlainMap", "DesertMap", "DarkPlainsMap", "SnowMap" };

    public static void Register()
    {
        SceneManager.scenesInBuild["Menu"] = () =>
        {
            var menu = new GameObject("WorldSettingManager").AddComponent<WorldSettingManager>();
            // These names must be private fields of WorldSettingManager and are also the
            // GameObject names the menu code and tests look up.
            foreach (string field in new[] { "size", "wrldName", "seed" })
                Set(menu, field, new GameObject(field).AddComponent<TMP_InputField>());
        };

        SceneManager.scenesInBuild["Game"] = () =>
        {
            new GameObject("NetworkManager").AddComponent<CustomNetworkManager>();
            new GameObject("NetFix").AddComponent<NetFix>();

            var grid = new GameObject("Grid");
            var maps = new Dictionary<string, Tilemap>();
            // Each name must match a GameObject that GameObject.Find looks up and a private field
            // of LazyFloodFill, which gets its tilemap by that name.
            foreach (string name in Tilemaps)
            {
                var map = new GameObject(name);
                map.transform.parent = grid.transform;
                maps[name] = map.AddComponent<Tilemap>();
            }

            var world = new GameObject("LazyFloodFill").AddComponent<LazyFloodFill>();
            foreach (var (name, map) in maps)
                Set(world, name, map);
            // Con 1 casi no hay semillas de bioma
            Set(world, "indiceDeProb", 10);
            world.bordes = Tiles(7);
            world.nature = Tiles(8);
            world.snowTreeAndRocks = Tiles(8);
            world.plainTreeAndRocks = Tiles(5);
            world.driedTreeAndRocks = Tiles(7);

            // El prefab queda fuera de la escena
            var beetle = PlayerLoop.Asset("RhinoBeetle");
            // Program and the tests find beetles by this tag.
            beetle.tag = "NPC";
            var animator = beetle.AddComponent<Animator>();
            // The tests read the Death parameter from this same Animator.
            beetle.AddComponent<NetworkAnimator>().animator = animator;
            beetle.AddComponent<Collider2D>();
            // The beetle walks only on tiles of these tilemaps, and SpawnManager gets the same
            // maps, so beetles are placed on land.
            Set(beetle.AddComponent<RhinoBeetle>(), "tilemapNames", Land.ToList());

            var spawnManager = new GameObject("SpawnManager").AddComponent<SpawnManager>();
            Set(spawnManager, "tilemaps", Land.Select(name => maps[name]).ToList());
            Set(spawnManager, "prefabsToSpawn", new List<GameObject> { beetle });

            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = new Vector3(world.n / 2, world.n / 2);
            player.AddComponent<Collider2D>();
            // ActiveGameObjects turns beetles on only within its dist of the player.
            player.AddComponent<ActiveGameObjects>();
        };
    }

    // Tiles en blanco en lugar del arte
    static TileBase[] Tiles(int count) => Enumerable.Range(0, count).Select(_ => new TileBase()).ToArray();

    /// <summary>
    /// GetField searches only non-public instance fields. A missing or public field gives a null
    /// FieldInfo and a NullReferenceException, and a value of the wrong type makes SetValue throw
    /// ArgumentException.
    /// </summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
