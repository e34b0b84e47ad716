/*
 * Copies the world settings typed in the menu into PlayerPrefs, under the keys LazyFloodFill reads
 * in Awake, and records the path of a chosen saved world.
 */
using UnityEngine;
using TMPro;


public class WorldSettingManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField size;
    [SerializeField] private TMP_InputField wrldName;
    [SerializeField] private TMP_InputField seed;
    private bool isLoaded;

    // Start is called before the first frame update
    void Start()
    {
        // Prefills a random seed from 0 to 9999, which the player can edit before storing it.
        seed.text = Random.Range(0,10000).ToString();
        if (size == null)
        {
            Debug.LogError("No se ha asignado el TMP_InputField en el Inspector.");
            return;
        }
    }
    /// <summary>
    /// Writes the field's text to the key for its kind. After ObtenerMundoGuardado has run, name
    /// changes are ignored.
    /// </summary>
    private void ObtenerTextoDeInputField(TMP_InputField texto, string tipo)
    {
        string textoEnCampo = texto.text;
        if(tipo == "size")
            PlayerPrefs.SetString("MapSize",textoEnCampo);
        if(tipo == "name" && !this.isLoaded)
            PlayerPrefs.SetString("MapName",textoEnCampo);
        if(tipo == "seed")
            PlayerPrefs.SetString("MapSeed",textoEnCampo);
        PlayerPrefs.Save();
    }
    public void ObtenerTextoBotonSize()
    {
        ObtenerTextoDeInputField(size, "size");
    }
    public void ObtenerTextoBotonName()
    {
        ObtenerTextoDeInputField(wrldName, "name");
    }
    public void ObtenerTextoBotonSeed()
    {
        ObtenerTextoDeInputField(seed, "seed");
    }
    /// <summary>
    /// Marks the next session as a load: LazyFloodFill takes MapMatrix as the file path and resets
    /// Loading to false after painting.
    /// </summary>
    public void ObtenerMundoGuardado( string filePath)
    {
        isLoaded = true;
        PlayerPrefs.SetString("MapMatrix",filePath);
        PlayerPrefs.SetString("Loading","true");
        PlayerPrefs.Save();
    }
}
