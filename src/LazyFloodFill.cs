/*
 * Builds a square grid of integers from a seed, saves it as comma-separated text in a .world file,
 * reads it back and paints it onto biome tilemaps with random vegetation. Start drives the flow.
 * Awake loads settings from PlayerPrefs. Then either GenerateMap runs and WriteToFile stores the
 * result, or a saved path is taken, and ReadFromFile, StringToArray and MapLoad turn the text into
 * tiles. GenerateMap picks sparse seed cells via LazyBoolFill, grows them into zero cells with
 * repeated FloodFill passes and smooths one-cell notches. Generation and loading must agree on n,
 * because the parser reads exactly n rows and n columns.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Tilemaps;
using Mirror;
using System.IO;

// MapManager es el modificador del Tilemap que altera la forma del suelo y lo rellena de Grama, 
public class LazyFloodFill : NetworkBehaviour
{
    /// <summary>
    /// Odds divisor for vegetation: each decoration check draws Random.Range(0, natureProb) or a
    /// multiple of it and fires on one value, so with 50 a check succeeds about 1 time in 50 per
    /// cell.
    /// </summary>
    [SerializeField] public int natureProb = 50;
    /// <summary>
    /// Sets the diagonal reach of a seed point in LazyBoolFill and the range of the coin in
    /// FloodFill; the coin's threshold is half the range, so it comes up true about half the time
    /// whatever the value.
    /// </summary>
    [SerializeField] private int indiceDeProb = 1;
    /// <summary>
    /// Number of FloodFill passes; Awake replaces the Inspector value with n/8 rounded.
    /// </summary>
    [SerializeField] private int Iter = 10;

    [SerializeField] private Tilemap SwampMap; //Indispensable

    [SerializeField] private Tilemap PlainMap; //Indispensable

    [SerializeField] private Tilemap DesertMap; //Indispensable

    [SerializeField] private Tilemap DarkPlainsMap;

    [SerializeField] private Tilemap SnowMap; //Indispensable

    [SerializeField] private Tilemap WaterMap; //Indispensable

    [SerializeField] private Tilemap Nature;

    [SerializeField] private Tilemap NatureNotCollider;

    [SerializeField] private Tilemap NatureNotColliderUp;

     /// <summary>
     /// Ground tiles indexed by cell value. Generated values fall in [0, bordes.Length), but
     /// MapLoad only draws values 0 to 6 onto a biome map.
     /// </summary>
     [SerializeField] public TileBase[] bordes; //Indispensable

     [SerializeField] public TileBase[] nature;

     [SerializeField] public TileBase[] snowTreeAndRocks;

     [SerializeField] public TileBase[] plainTreeAndRocks;

     [SerializeField] public TileBase[] driedTreeAndRocks;

    /// <summary>
    /// Side length of the square grid; Awake forces it to at least 400.
    /// </summary>
    [SyncVar] public int n;
    [SyncVar] private string worldName;
    [SyncVar] public int seed;

    [SyncVar]public bool LoadMap;
    private string extension = ".world";
    
    /// <summary>
    /// Map text as read from disk; the local player relays it to the clients through the server.
    /// </summary>
    [SyncVar] private string mapString;

    private SpawnManager spawnManager;

    private string filePath;
    /// <summary>
    /// Reads the world settings the menu saved in PlayerPrefs, using the defaults when a key is
    /// missing.
    /// </summary>
    private void Awake()
    {
        this.n = int.Parse(PlayerPrefs.GetString("MapSize","100"));     
        this.worldName = PlayerPrefs.GetString("MapName","newWorld"); 
        this.seed = int.Parse(PlayerPrefs.GetString("MapSeed","0000"));   
        this.LoadMap = bool.Parse(PlayerPrefs.GetString("Loading","false"));   
        this.n = (this.n < 400) ? 400 : this.n;
        // Example: n = 400 gives 50 flood passes, and n = 1000 gives 125.
        this.Iter = Mathf.RoundToInt(n*0.125f);
    }

    /// <summary>
    /// A new world is generated and written to disk first, so the same read path serves both new
    /// and saved worlds. At the end Loading is reset, so the next session generates a new world
    /// unless the menu sets the flag again.
    /// </summary>
    private void Start()
    {
        Debug.Log("local: "+isLocalPlayer);
        Debug.Log("isowned "+isOwned);
        if (isLocalPlayer)
        {
            // The command reaches the server, which pushes the flag to the clients through
            // RpcRecibirLoading.
            CmdEnvioLoading(LoadMap);
        }

        if(!LoadMap)
        {
            // Creates the file Worlds/<worldName>.world under Application.dataPath, replacing any
            // file of that name.
            filePath = CrearCarpeta();
            WriteToFile(filePath,GenerateMap());
            Debug.Log("Archivo creado en: " + filePath);
        }
        
        // Loading uses the path the menu stored when a saved world was chosen.
        if(LoadMap) filePath = PlayerPrefs.GetString("MapMatrix");

        Debug.Log("variables: n = " + n + "worldName = " + worldName + "seed = " + seed +  "LoadMap = "+ LoadMap + "MapMatrix = "+ PlayerPrefs.GetString("MapMatrix"));
        // After a failed read this is an empty string after logging, which gives StringToArray one
        // line instead of n.
        this.mapString = ReadFromFile(filePath);

        if(isLocalPlayer)
        {
            CmdEnviarDatosDelMapa(this.mapString);
        }

        MapLoad(this.mapString);
        // SpawnObjects is called only after the tilemaps are painted; a GameObject named
        // SpawnManager must exist in the scene.
        spawnManager = GameObject.Find("SpawnManager").GetComponent<SpawnManager>();
        spawnManager.SpawnObjects();

        PlayerPrefs.SetString("Loading","false");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns the target path and creates the Worlds folder if needed, since StreamWriter does not
    /// create missing directories.
    /// </summary>
    private string CrearCarpeta()
    {
        string folderPath = Path.Combine(Application.dataPath,"Worlds");
        if(!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
            Debug.Log("Carpeta creada exitosamente.");
        }

        string filePath = Path.Combine(folderPath, worldName+extension);
        Debug.Log("Ruta completa del archivo: " + filePath);
        return filePath;
    }

    #region Server

    /// <summary>
    /// Runs on the server when the local player calls it, then forwards the flag to the clients.
    /// </summary>
    [Command]
    public void CmdEnvioLoading(bool load)
    {
        RpcRecibirLoading(load);
    }

    [ClientRpc]
    public void RpcRecibirLoading(bool load)
    {
        this.LoadMap = load;
    }

    /// <summary>
    /// Same relay as the loading flag: the server receives the map text and each client stores it
    /// in mapString.
    /// </summary>
    [Command]
    public void CmdEnviarDatosDelMapa(string matriz)
    {
        RpcRecibirDatos(matriz);
    }

    [ClientRpc]
    void RpcRecibirDatos(string matriz)
    {
        this.mapString = matriz;
    }

    #endregion

    #region CodigoFuente
    /// <summary>
    /// Writes data in full, replacing existing content. Any exception is logged and swallowed, so a
    /// failed write only shows up when the file is read.
    /// </summary>
    void WriteToFile(string filePath,string data)
    {
        try
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                writer.Write(data);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error al escribir en el archivo: " + e.Message);
        }
    }

    /// <summary>
    /// Returns the whole file, or an empty string after logging if opening or reading throws.
    /// </summary>
    string ReadFromFile(string filePath)
    {
        string content = "";
        try
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
               content = reader.ReadToEnd();
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError("Error al leer desde el archivo: " + e.Message);
        }
        return content;
    }

    /// <summary>
    /// Random is reseeded first, so the same seed, n and settings give the same grid. Cells start
    /// at 0 except the ones LazyBoolFill picks, which get a random value, and the flood passes then
    /// spread nonzero values into zero neighbours.
    /// </summary>
    private string GenerateMap()
    {
        Random.InitState(this.seed);

        int[,] matrix = new int[n,n];
        //Estado inicial de llenado de Mapa

        for(int i = 0; i < n; i++)
        {
            for(int j = 0; j < n; j++)
            {

                if(LazyBoolFill(i,j))
                {
                    matrix[i,j] = Random.Range(0,bordes.Length);
                }
                else
                {
                    matrix[i,j] = 0; 
                }
            }
        }
        // Updates happen in place, so a value copied into a cell can move on to the next cell in
        // the same pass along increasing i and j. The edge rows and columns are never updated and
        // keep their starting value.
        for(int iter = 0; iter < this.Iter; iter++)
        {
            
            for(int i = 0; i < n; i++)
            {
                for(int j = 0; j < n; j++)
                {
                    if( 0 <= i-1 && i+1 < this.n && 0 <= j-1 && j+1 < this.n)
                    {
                        // The arguments map to izq = i-1, der = i+1, arr = j+1 and abj = j-1.
                        matrix[i,j] = FloodFill(matrix[i,j],
                                                matrix[i-1,j],
                                                matrix[i+1,j],
                                                matrix[i,j+1],
                                                matrix[i,j-1]);
                    }
                }
            }
        }

        // Smoothing: an interior cell whose four neighbours share one value different from its own
        // takes that value, so a 3 surrounded by four 2s becomes 2. This runs once, also in place.
        for(int i = 0; i < n; i++)
        {
            for(int j = 0; j < n; j++)
            {
                //LLenado de zonas lisas (Mejora visual)
                int up = 0; 
                if(0 <= i-1 && i+1 < this.n && 0 <= j-1 && j+1 < this.n)
                {
                    up = matrix[i,j+1];
                    if(matrix[i-1,j] == up &&
                    matrix[i+1,j] == up &&
                    matrix[i, j+1] == up &&
                    matrix[i, j-1] == up &&
                    up != matrix[i,j])
                    {
                        matrix[i,j] = up;
                    }
                }
            }
        }

        //devolver un string con el mapa 
        return ArrayToString(matrix);
        
    }

    /// <summary>
    /// Each cell paints its ground tile on the 3x3 block around (i, j), so blocks of neighbouring
    /// cells overlap and the later cell in the scan wins on that tilemap; the biome branch then
    /// adds random decoration. Values 0 and 1 are water, 2 plain, 3 desert, 4 snow, 5 dark plains
    /// and 6 swamp; any other value gets no ground tile here.
    /// </summary>
    private void MapLoad(string mapString)
    {
        int[,] matrix = StringToArray(mapString);

        for(int i = 0; i < n; i++)
        {
            
            for(int j = 0; j < n; j++)
            {
                TileBase tile = bordes[matrix[i,j]];
                if (matrix[i,j] == 0 || matrix[i,j] == 1)
                {
                    SeteadoBordes(WaterMap, tile, i, j);
                }
                if (matrix[i,j] == 2)
                {
                    SeteadoBordes(PlainMap, tile, i, j);
                    //PentagonoEnPlains
                    TileBase plainLog = plainTreeAndRocks[0];
                    TileBase treeShadow = plainTreeAndRocks[1];
                    TileBase treeBush = plainTreeAndRocks[2];

                    TreeSet(3, i,j, plainLog, treeShadow, treeBush);
                    
                    //PiedraEnPlanicies
                    TileBase rock = plainTreeAndRocks[3];
                    TreeSet(4, i,j, plainLog, treeShadow, rock);

                    //GramaEnPlanicies
                    TileBase grass0 = nature[0];
                    TileBase grass1 = nature[1];
                    TileBase grass5 = nature[5];
                    // These are three independent draws. A later success on Nature replaces an
                    // earlier tile in the same cell, so grass5 wins over grass0 when both fire.
                    if(UnityEngine.Random.Range(0,natureProb) == 0)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),grass0);
                    }
                    if(1 == UnityEngine.Random.Range(0,natureProb))
                    {
                        NatureNotCollider.SetTile(new Vector3Int(i,j,0),grass1);
                    }
                    if(2 == UnityEngine.Random.Range(0,natureProb))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),grass5);
                    }
                }
                if(matrix[i,j] == 3)
                {
                    SeteadoBordes(DesertMap,tile,i,j);
                    //LLenarDesiertoDeRamaSeca
                    TileBase bush0 = nature[3];
                    TileBase bush1 = nature[4];
                    TileBase dryTree = driedTreeAndRocks[3];

                    TileBase dryTreeShadow = driedTreeAndRocks[4];
                    TileBase dryTreeBushTop0 = driedTreeAndRocks[5];
                    TileBase dryTreeBushTop1 = driedTreeAndRocks[6];
                    if(UnityEngine.Random.Range(0,natureProb) == 0)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bush0);
                    }
                    if(1 == UnityEngine.Random.Range(0,natureProb))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bush1);
                    }
                    // Desert trees draw from natureProb*3, so with 50 each fires about 1 time in
                    // 150. The top part goes one row up, on NatureNotColliderUp.
                    if(2 == UnityEngine.Random.Range(0,natureProb*3))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),dryTree);
                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),dryTreeShadow);
                    }
                    if(3 == UnityEngine.Random.Range(0,natureProb*3))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),dryTreeBushTop0);
                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),dryTreeBushTop1);
                    }
                }
                if(matrix[i,j] == 4)
                {
                    SeteadoBordes(SnowMap, tile, i, j);
                    //LLenarOasisDeHieleConNaturaleza
                     TileBase bushSnow = nature[2];
                     TileBase bushSnow2 = nature[6];
                     TileBase snowTree = snowTreeAndRocks[0];
                     TileBase snowTreeShadow = snowTreeAndRocks[1];
                     TileBase snowTreeTop = snowTreeAndRocks[2];
                     TileBase snowTreeRock = snowTreeAndRocks[3];
                     TileBase snowTreeBushTop = snowTreeAndRocks[4];
                     TileBase snowTreeRockTop = snowTreeAndRocks[5];
                     TileBase rockY = snowTreeAndRocks[6];
                     TileBase rockR = snowTreeAndRocks[7];
                    if(UnityEngine.Random.Range(0,natureProb) == 0)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bushSnow);    
                    }
                    if(1 == UnityEngine.Random.Range(0,natureProb))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bushSnow2);             
                    }
                    TreeSet(2,i,j, snowTree, snowTreeShadow, snowTreeTop);
                    TreeSet(3,i,j, snowTreeRock, snowTreeBushTop, snowTreeRockTop);
                    // A rock two cells wide at i and i+1, with its top row at j+1. It is placed
                    // only when Nature is empty at i-2, i-1 and at (i, j-1), and
                    // NatureNotColliderUp is empty at (i, j+2).
                    if(4 == UnityEngine.Random.Range(0,natureProb*2) && 
                    Nature.GetTile(new Vector3Int(i-2,j,0)) == null &&
                    Nature.GetTile(new Vector3Int(i-1,j,0)) == null &&
                    NatureNotColliderUp.GetTile(new Vector3Int(i,j+2,0)) == null &&
                    Nature.GetTile(new Vector3Int(i,j-1,0)) == null)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),rockY);
                        Nature.SetTile(new Vector3Int(i+1,j,0),rockY);
                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),rockR);
                        NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+1,0),rockR);
                    }
                }
                if(matrix[i,j] == 5)
                {
                    SeteadoBordes(DarkPlainsMap, tile, i, j);
                    TileBase darkPlainLog = plainTreeAndRocks[0];
                    TileBase treeShadow = plainTreeAndRocks[1];
                    TileBase treeBush = plainTreeAndRocks[2];

                    TreeSet(3, i,j, darkPlainLog, treeShadow, treeBush);

                    TileBase rock = plainTreeAndRocks[4];
                    TreeSet(5, i,j,darkPlainLog, treeShadow, rock);

                    TileBase grass0 = nature[0];
                    TileBase grass1 = nature[1];
                    TileBase grass5 = nature[5];
                    if(UnityEngine.Random.Range(0,natureProb) == 0)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),grass0);
                    }
                    if(1 == UnityEngine.Random.Range(0,natureProb))
                    {
                        NatureNotCollider.SetTile(new Vector3Int(i,j,0),grass1);
                    }
                    if(2 == UnityEngine.Random.Range(0,natureProb))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),grass5);
                    }
                }
                if(matrix[i,j] == 6)
                {
                    SeteadoBordes(SwampMap, tile, i, j);
                    TileBase bush = nature[0];
                    TileBase bush2 = nature[7];
                    TileBase dryTree = driedTreeAndRocks[0];
                    TileBase dryShadow = driedTreeAndRocks[1];
                    TileBase dryBushTreeTop = driedTreeAndRocks[2];
                    TreeSet(2, i,j, dryTree,dryShadow,dryBushTreeTop);
                    if(UnityEngine.Random.Range(0,natureProb) == 0)
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bush);
                    }
                    if(1 == UnityEngine.Random.Range(0,natureProb))
                    {
                        Nature.SetTile(new Vector3Int(i,j,0),bush2);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Places a tree two columns wide: the trunk at (i, j) on Nature, the shadow at (i+1, j) on
    /// NatureNotCollider, and treeBush over columns i and i+1 at rows j+1 to j+3 on
    /// NatureNotColliderUp. index is the draw value that triggers the tree; any index below
    /// natureProb*3 gives the same odds, 1 in natureProb*3.
    /// </summary>
    private void TreeSet(int index, int i, int j, TileBase treeLog,TileBase treeShadow, TileBase treeBush)
    {
        // Skipped when Nature holds a tile one or two columns to the left in the same row, or when
        // NatureNotColliderUp already has a tile at (i, j+3).
        if(index == UnityEngine.Random.Range(0,natureProb*3) && 
            Nature.GetTile(new Vector3Int(i-2,j,0)) == null &&
            Nature.GetTile(new Vector3Int(i-1,j,0)) == null &&
            NatureNotColliderUp.GetTile(new Vector3Int(i,j+3,0)) == null)
            {
                Nature.SetTile(new Vector3Int(i,j,0),treeLog);
                NatureNotCollider.SetTile(new Vector3Int(i+1,j,0), treeShadow);
                NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+1,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i,j+2,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+2,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i,j+3,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+3,0),treeBush);
            }
    }

    /// <summary>
    /// Sets the same tile on all nine cells of the 3x3 block centred on (i, j).
    /// </summary>
    private void SeteadoBordes(Tilemap tilemap, TileBase tile, int i, int j)
    {
        tilemap.SetTile(new Vector3Int(i,j,0), tile);
        tilemap.SetTile(new Vector3Int(i+1,j,0), tile);
        tilemap.SetTile(new Vector3Int(i+1,j+1,0), tile);
        tilemap.SetTile(new Vector3Int(i,j+1,0), tile);
        tilemap.SetTile(new Vector3Int(i-1,j,0), tile);
        tilemap.SetTile(new Vector3Int(i-1,j-1,0), tile);
        tilemap.SetTile(new Vector3Int(i,j-1,0), tile);
        tilemap.SetTile(new Vector3Int(i-1,j+1,0), tile);
        tilemap.SetTile(new Vector3Int(i+1,j-1,0), tile);    
    }

    /// <summary>
    /// Row i becomes one text line of n comma-separated values. Lines are joined with AppendLine,
    /// which is the platform newline, and the last line has none. For n = 2 this gives '0,3', a
    /// newline, then '2,2'.
    /// </summary>
    private string ArrayToString(int[,] array){
        StringBuilder oString = new StringBuilder();
        for(int i = 0; i < n; i++){
            for(int j = 0; j < n; j++){
                oString.Append(array[i,j]);
                if(j < n-1){
                    oString.Append(",");
                }
            }
            if( i < n-1){
                oString.AppendLine();
            }
        }
        return oString.ToString();
    }

    /// <summary>
    /// Reads exactly n lines of n values using the current n, so the text must have been written
    /// with at least that size. Splitting on '\n' leaves a '\r' on Windows newlines, which
    /// int.Parse accepts as trailing white space.
    /// </summary>
    private int[,] StringToArray(string mapString){
        string[] lineas = mapString.Split('\n');
        int[,] array = new int[n,n];
        for(int i = 0; i < n; i++){
            string[] valores = lineas[i].Split(',');
            for(int j = 0; j < n; j++){
                array[i,j] = int.Parse(valores[j]);
            }
        }
        return array;
    }

    /// <summary>
    /// Draws a fresh random point on every call and returns true when (x, y) is that point or lies
    /// on one of its diagonals within indiceDeProb - 1 steps. With indiceDeProb = 1 only the point
    /// itself counts, so each cell has a 1 in n² chance and a grid 400 wide gets about one seed
    /// cell on average.
    /// </summary>
    private bool LazyBoolFill(int x,int y)
    {
        int seedx = UnityEngine.Random.Range(0,this.n);
        int seedy = UnityEngine.Random.Range(0,this.n);
            for(int iter = 0; iter < indiceDeProb; iter++)
            {
                if(x == seedx && y == seedy || 
                x == seedx-iter && y == seedy-iter ||
                x == seedx+iter && y == seedy+iter ||
                x == seedx+iter && y == seedy-iter ||
                x == seedx-iter && y == seedy+iter )
                {
                    return true;
                }
            }
            return false;
    }
    
    /// <summary>
    /// Only a zero cell can change. When the coin is true it takes the first nonzero neighbour in
    /// the order i-1, j-1, j+1, i+1; otherwise, or when all neighbours are zero, it keeps its
    /// value.
    /// </summary>
    private int FloodFill(int actual, int izq, int der, int arr, int abj)
    {
        // One draw per call serves all four checks, so the cell tries every neighbour or none.
        // With indiceDeProb = 1 the coin is Random.Range(0f, 1f) > 0.5.
        bool decision = UnityEngine.Random.Range(0f,indiceDeProb) > (indiceDeProb/2f);

        if(actual == 0)
        {
            if(izq != 0 & decision)
            {return izq;}
            if(abj != 0 & decision)
            {return abj;}
            if(arr != 0 & decision)
            {return arr;}
            if(der != 0 & decision)
            {return der;}
        }  
        return actual;          
    }
    
    
    #endregion
}
