using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// El estado del motor es estático
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    [Fact]
    public void MenuStoresWhatItsButtonsRead()
    {
        SceneManager.scenesInBuild["Menu"] = () =>
        {
            var menu = new GameObject("WorldSettingManager").AddComponent<WorldSettingManager>();
            foreach (var field in new[] { "size", "wrldName", "seed" })
                typeof(WorldSettingManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(menu, new GameObject(field).AddComponent<TMP_InputField>());
        };
        SceneManager.LoadScene("Menu");
        PlayerLoop.RunFrame();
        var menu = Find<WorldSettingManager>("WorldSettingManager");
        var seed = Find<TMP_InputField>("seed");
        Assert.InRange(int.Parse(seed.text), 0, 9999);
        Find<TMP_InputField>("size").text = "500";
        Find<TMP_InputField>("wrldName").text = "prueba";
        menu.ObtenerTextoBotonSize();
        menu.ObtenerTextoBotonName();
        menu.ObtenerTextoBotonSeed();
        Assert.Equal(("500", "prueba", seed.text), (PlayerPrefs.GetString("MapSize"), PlayerPrefs.GetString("MapName"), PlayerPrefs.GetString("MapSeed")));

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
        Frames(45);
        Assert.Equal(0, loads);
        Frames(15);
        SceneManager.sceneLoaded -= Loaded;
        Assert.Equal(1, loads);

        Find<NetFix>("NetFix").quit();
        Assert.False(NetworkServer.active);
        Assert.False(Application.isPlaying);
    }
}
