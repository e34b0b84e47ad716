/*
 * Moves a networked creature in random cardinal directions, easing toward each new heading and
 * stepping only onto cells that hold a tile in the current biome tilemap. A countdown in Update
 * stops it on expiry, after which the next frame picks a new direction, and the walkable tilemap
 * rotates to the next biome. Touching a player starts death and destruction, while obstacles or
 * empty cells halt it.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using Mirror;

public class RhinoBeetle : NetworkBehaviour
{
    public float moveSpeed = 3f;
    public float changeDirectionInterval = 2f;
    public float stopInterval = 1f;
    public float lerpSpeed = 5f;
    public float collisionCheckRadius = 0.2f;

    private float timer;
    private float stopTimer;
    private Vector2 currentDirection;
    private Vector2 targetDirection;
    private readonly Vector2[] possibleDirections =
    {
        Vector2.up, Vector2.down, Vector2.left, Vector2.right
    };
    private Transform characterTransform;
    private bool facingRight = true;
    private Animator animator;
    private NetworkAnimator networkAnimator;

    private List<Tilemap> biomes;
    private TilemapCollider2D biomeCollider;
    private Vector3Int currentTilePosition;
    private bool isMoving;

    [SerializeField]
    private List<string> tilemapNames;

    private int currentBiomeIndex = 0;
    [SerializeField]
    private string obstacleTag = "Obstacle";
    [SerializeField]
    private string playerTag = "Player";
    /// <summary>
    /// Position at the end of the previous Update, so the walking animation is set only on frames
    /// where the creature actually moved.
    /// </summary>
    private Vector3 posPasada = Vector3.zero;
    [SerializeField]
    private int playerDist = 30;

    void Start()
    {

        biomes = new List<Tilemap>();

        GameObject gridObject = GameObject.Find("Grid");
        if (gridObject != null)
        {
            // Names that do not resolve are logged and skipped, so biomes can be shorter than
            // tilemapNames, with indices following the found order.
            foreach (string tilemapName in tilemapNames)
            {
                Tilemap foundTilemap = FindTilemapByName(gridObject, tilemapName);
                if (foundTilemap != null)
                {
                    biomes.Add(foundTilemap);
                }
                else
                {
                    Debug.LogError("No se encontró el Tilemap con el nombre: " + tilemapName);
                }
            }
        }
        else
        {
            Debug.LogError("No se encontró el GameObject 'Grid'");
        }

        networkAnimator = GetComponent<NetworkAnimator>();
 

        // A random initial countdown between 0 and changeDirectionInterval, so creatures spawned
        // together generally change direction at different times.
        timer = Random.Range(0f, changeDirectionInterval);
        stopTimer = 0f;
        SetRandomDirection();

        characterTransform = transform;

        animator = GetComponent<Animator>();

        // Uses the first resolved tilemap, so at least one tilemap name must have been found.
        biomeCollider = biomes[currentBiomeIndex].GetComponent<TilemapCollider2D>();
        currentTilePosition = biomes[currentBiomeIndex].WorldToCell(transform.position);
    }

    Tilemap FindTilemapByName(GameObject gridObject, string tilemapName)
    {
        // Passing true includes inactive children; the first child with a matching name decides
        // the result even if it has no Tilemap.
        Transform[] children = gridObject.GetComponentsInChildren<Transform>(true); // Incluir hijos desactivados
        foreach (Transform child in children)
        {
            if (child.name == tilemapName)
            {
                Tilemap tilemap = child.GetComponent<Tilemap>();
                if (tilemap != null)
                {
                    return tilemap;
                }
                else
                {
                    Debug.LogError("El GameObject con el nombre " + tilemapName + " no tiene un componente Tilemap.");
                    return null;
                }
            }
        }

        Debug.LogError("No se encontró el GameObject con el nombre: " + tilemapName);
        return null;
    }

    void Update()
    {
        // False means a stop was requested; this frame picks a new target and shows the idle pose
        // before resuming.
        if (!isMoving)
        {
            SetRandomDirection();
            SyncAnimation(Vector2.zero);
            isMoving = true;
        }

        // Eases toward the target: with lerpSpeed 5 and a 0.02 s frame, t is 0.1, so the heading
        // covers 10% of the gap each frame.
        currentDirection = Vector2.Lerp(currentDirection, targetDirection, lerpSpeed * Time.deltaTime);

        if (currentDirection != Vector2.zero)
        {
            MoveWithTilemap();
            if (posPasada != transform.position)
            {
                SyncAnimation(currentDirection);
            }
        }

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, 1f);
            foreach (Collider2D collider in colliders)
            {
                if (collider.CompareTag(obstacleTag))
                {
                    isMoving = false;
                    break;
                }
            }
            // Stops whatever the obstacle scan found, so every countdown expiry forces a new
            // direction on the next frame.
            isMoving = false;
            timer = Random.Range(0f, changeDirectionInterval);
            stopTimer = Random.Range(0f, stopInterval);

            // Cambiar al siguiente bioma y actualizar el collider
            currentBiomeIndex = (currentBiomeIndex + 1) % biomes.Count;
            biomeCollider = biomes[currentBiomeIndex].GetComponent<TilemapCollider2D>();
        }

        CheckFlip();
        posPasada = transform.position;
    }

    void SetRandomDirection()
    {
        int randomIndex = Random.Range(0, possibleDirections.Length);
        targetDirection = possibleDirections[randomIndex];
    }

    void CheckFlip()
    {
        // Only a sign change of x flips, setting localScale to exactly (±1, 1, 1).
        if (currentDirection.x > 0f && !facingRight)
        {
            characterTransform.localScale = new Vector3(1f, 1f, 1f);
            facingRight = true;
        }
        else if (currentDirection.x < 0f && facingRight)
        {
            characterTransform.localScale = new Vector3(-1f, 1f, 1f);
            facingRight = false;
        }
    }

    void SyncAnimation(Vector2 direction)
    {
        // After normalizing, 0.5 thresholds pick the flags: (0.6, 0.8) sets Up and Right, and a
        // zero vector leaves all three false for the idle pose.
        direction.Normalize();
        animator.SetBool("Up", direction.y > 0.5f);
        animator.SetBool("Right", direction.x > 0.5f || direction.x < -0.5f);
        animator.SetBool("Down", direction.y < -0.5f);

        networkAnimator.animator.SetBool("Up", direction.y > 0.5f);
        networkAnimator.animator.SetBool("Right", direction.x > 0.5f || direction.x < -0.5f);
        networkAnimator.animator.SetBool("Down", direction.y < -0.5f);
    }

    void MoveWithTilemap()
    {
        Vector3 newPosition = (Vector2)characterTransform.position + moveSpeed * Time.deltaTime * currentDirection; // Calcular la nueva posición

        Vector3Int tilePosition = biomes[currentBiomeIndex].WorldToCell(newPosition);
        TileBase tile = biomes[currentBiomeIndex].GetTile(tilePosition);

        Collider2D[] colliders = Physics2D.OverlapCircleAll(newPosition, collisionCheckRadius); // Detectar colisiones en la nueva posición

        // The step is taken before the collider scan, so the creature enters the cell and then
        // stops if a player or obstacle overlaps the probe.
        if (tile != null)
        {
            characterTransform.Translate(moveSpeed * Time.deltaTime * (Vector3)currentDirection);
            currentTilePosition = tilePosition;
            foreach (Collider2D collider in colliders)
            {
                if (collider.CompareTag(playerTag))
                {
                    isMoving = false;
                    animator.SetTrigger("Death");
                    // Destroyed after one second, leaving time for the Death trigger to play.
                    Destroy(gameObject, 1);
                    return;
                }
                if (collider.CompareTag(obstacleTag))
                {
                    isMoving = false;
                    return;
                }
            }
        }
        else
        {
            // No tile at the target cell in the active biome, so the creature stays put and the
            // next frame picks a new direction.
            isMoving = false;
            return;
        }
    }
}
