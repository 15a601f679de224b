/*
 * Builds a tile-based level at startup from a seeded random grid of walls. The grid is filled,
 * smoothed by neighbour-count rules and stripped of open areas not connected to the centre, and
 * then turned into level pieces whose side connections must agree with their neighbours. Start
 * runs every step in a fixed order, and the steps share state through the _map, _openMap, _edgeMap
 * and _pieces grids, all indexed by cell and placed in the world at cell times pieceSize. Once the
 * pieces exist, it places mission or replacement pieces, player and objective spawns and
 * decorations, and then sets the background, ambient audio, a camera boundary traced around the
 * open region, and fog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public Camera backgroundCamera;

    /// <summary>
    /// A new container is created once the counter exceeds this value, but the piece that tripped
    /// it stays in the old container, so each full container holds MaxItemsPerContainer + 1 pieces
    /// (51 with the default of 50).
    /// </summary>
    public int MaxItemsPerContainer = 50;

    /// <summary>
    /// Prefab instantiated for every new container; LevelContainer always points at the instance
    /// currently receiving pieces.
    /// </summary>
    public GameObject container;
    public GameObject LevelContainer;
    /// <summary>
    /// Receives decorations, their children and collectibles; createDecos later walks its direct
    /// children to enlarge their mesh bounds.
    /// </summary>
    public GameObject DecoContainer;
    public GameObject spawnContainer;

    public AudioSource ambientAudio;
    public float cameraLimitsRadius;

    /// <summary>
    /// Count of pieces in the current LevelContainer, shared by getPiece and placePiece and reset
    /// to 0 whenever a new container is made.
    /// </summary>
    private int _ContainerMaxItems;

	private int _maxWidth;
    private int _maxHeight;
    /// <summary>
    /// Half-widths of the cross of corridors the fill always leaves open; with a width of 40 the
    /// middle is 20, and openWidth 3 keeps columns 18 to 22 open.
    /// </summary>
    public int openWidth;
    public int openHeight;

    /// <summary>
    /// Chance that each cell outside the border and the corridors starts as a wall in
    /// randomFillMap.
    /// </summary>
    [Range(0, 1)]
    public float wallPercentage;
    /// <summary>
    /// Per-cell chance that replaceOpenPieces tries a replacement at that cell.
    /// </summary>
    [Range(0, 1)]
    public float replacementPercentage;
    /// <summary>
    /// Default per-cell chance used by createDecos, which a level-specific value replaces or a boss
    /// level cuts.
    /// </summary>
    [Range(0, 1)]
    public float decoPercentage;
    /// <summary>
    /// Chance per fully open cell that generateCollectibles spawns a collectible there.
    /// </summary>
    [Range(0, 1)]
    public float collectiblePercentage;

    /// <summary>
    /// Number of reduceNoise passes run before the flood fill.
    /// </summary>
    public int iterations;

    /// <summary>
    /// World size of one cell; cell (x, y) sits at (x * pieceSize, 0, y * pieceSize), and half-cell
    /// offsets use integer division, so odd sizes round down.
    /// </summary>
    public int pieceSize;

    /// <summary>
    /// True means filled (wall); reduceNoise, dilateMap and generateSpawns replace the whole array,
    /// so a reference to it should not be kept across those calls.
    /// </summary>
    private bool[,] _map;
    /// <summary>
    /// True only for cells that constructMap gave an all-open piece; placePiece and decos with
    /// colliders set cells back to false.
    /// </summary>
    private bool[,] _openMap;
    /// <summary>
    /// True for cells with at most four filled cells in their 3x3 block; getExplorableMap hands it
    /// out and generateCameraLimits traces its outline.
    /// </summary>
    private bool[,] _edgeMap;
    /// <summary>
    /// Piece instance per cell; a null entry is a cell the neighbour pass still has to fill, and
    /// cleanMap sets deeply buried wall cells back to null.
    /// </summary>
    private LevelPiece[,] _pieces;

    /// <summary>
    /// Work queue for the neighbour pass: Start takes pieces from the front while
    /// createPieceNeighbours appends to the back, so pieces spread outward breadth-first until
    /// every reachable cell has one.
    /// </summary>
    private List<LevelPiece> _openPieces;

    /// <summary>
    /// The mission's spawn points
    /// </summary>
    public List<SpawnPosition> _spawns { get; private set; }

    /// <summary>
    /// Boundary polygon in world XZ coordinates, built once by generateCameraLimits and null until
    /// then.
    /// </summary>
    private List<Vector2> _cameraLimits;

    /// <summary>
    /// The steps depend on this order; for example, spawns mark their cells filled in _map, and
    /// createDecos only places on cells with an empty 3x3 block, so running spawns first keeps
    /// decorations off them.
    /// </summary>
    void Start()
    {
		ListConfig< LevelSpecs, PlanetIds >.getSpecs( GameData.Instance.getSessionPlanet() ).LoadLevelAssets();

		var c = GameObject.Instantiate(container);
		LevelContainer = c;

		_maxWidth = (int)GameData.Instance.getSessionMapSize().x;
		_maxHeight = (int)GameData.Instance.getSessionMapSize().y;
		// Seeding here, right before the fill, means the same session seed and settings reproduce
		// the same sequence of Random draws through generation.
		Random.InitState( GameData.Instance.getSessionLevelSeed() );
		_pieces = new LevelPiece[_maxWidth, _maxHeight];
        _openPieces = new List<LevelPiece>();
        _spawns = new List<SpawnPosition>();
		// The base planet gets a walled but otherwise empty interior with no random walls.
		if ( GameData.Instance.getSessionPlanet() != PlanetIds.PLANET_BASE )
		{
			randomFillMap();
		}
		else
		{
			randomFillBaseMap();
		}

        for (int i = 0; i < iterations; i++)
        {
            reduceNoise();
        }

        // Runs after smoothing so that pockets created by smoothing are closed as well.
        removeUnreachableAreas();

		dilateMap ();
        createMinimapEdges();

        // constructMap queues only the wall pieces and places the all-open pieces directly; the
        // loop below then fills every remaining cell from those seeds.
        constructMap();

        while ( _openPieces.Count > 0 )
        {
			createPieceNeighbours(_openPieces[0]);
			_openPieces.RemoveAt(0);
		}

		// Runs after the neighbour pass because buried wall pieces still constrain findReqs while
		// neighbours are chosen; removing them earlier would leave null cells that the pass would
		// fill again.
		cleanMap();
		if (GameData.Instance.getSessionPlanet() != PlanetIds.PLANET_BASE)
		{
			Mission m = GameData.Instance.GetCurrentMission();
			// A mission that lists its own pieces uses them instead of random replacements.
			if (m && m.levelPieces.Count > 0)
			{
				placeCustomPieces();
			}
			else
			{
				replaceOpenPieces();
			}
			generateSpawns();
			cullSpawns();
			createDecos();
		}
		else
		{
			generateSpawns();
			cullSpawns();
		}

		SetBackgroundColor();
		PlayAmbientAudio();

		generateCameraLimits();

		FogSpecs fogSpecs = ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).getRandomFog();
		if(fogSpecs != null)
		{
			LevelController.Instance.GetComponent<FogShaderHelper>().SetSpecs(fogSpecs);
		}

        ListConfig<LevelSpecs, PlanetIds>.getSpecs( GameData.Instance.getSessionPlanet() ).UnloadLevelAssets();
    }

	void SetBackgroundColor()
	{
		backgroundCamera.GetComponent<Camera>().backgroundColor = ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).backgroundColor;
	}

    void PlayAmbientAudio()
    {
        // A separate random draw from the one in createDecos, so the audio and the visual ambient
        // effect come from independent calls.
        AmbientSpecs specs = ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).getRandomAmbientEffect();
        if (specs != null && specs.audio && ambientAudio)
         {
            ambientAudio.clip = specs.audio;
            AudioManager.Instance.playSound(ambientAudio, 1, 1, 1);
        }
    }

    public List<Vector2> getCameraLimits()
    {
        return _cameraLimits;
    }

    /// <summary>
    /// Returns true when any in-bounds cell within one step that shares a row or column with (i, j)
    /// is false in _edgeMap; diagonals are ignored, the centre is included, and out-of-bounds cells
    /// are skipped, so the grid border never counts.
    /// </summary>
    private bool hasAdjacentEdge(int i, int j)
    {
        for (int x = i -1; x <= i +1; x++)
        {
            for (int y = j-1; y <= j+1; y++)
            {
                if ( x < 0 || y < 0 || x >= _edgeMap.GetLength(0) || y >= _edgeMap.GetLength(1) )
                {
                    continue;
                }

                if ( _edgeMap[x, y] == false )
                {
                    if ( i == x || j == y )
                    {
					    return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Traces the outline of the _edgeMap region into an ordered loop of cells, then pushes each
    /// point half a cell outward to form the camera boundary.
    /// </summary>
    private void generateCameraLimits()
    {
        // Orthogonal steps come first, so the walk prefers straight moves over diagonal ones.
        List<Vector2> vectors = new List<Vector2>()
        {
            new Vector2(0, 1),
            new Vector2(-1, 0),
            new Vector2(0, -1),
            new Vector2(1, 0),
            new Vector2(1, 1),
            new Vector2(-1, 1),
            new Vector2(-1, -1),
            new Vector2(1, -1)
        };

        List<Vector2> points = new List<Vector2>();
        // Marks boundary cells that have not yet been appended to the walk.
        bool[,] hits = new bool[_edgeMap.GetLength(0), _edgeMap.GetLength(1)];

        for (int i = 0; i < _edgeMap.GetLength(0); i++)
        {
            for (int j = 0; j < _edgeMap.GetLength(1); j++)
            {
                // A boundary cell is an edge cell with at least one orthogonal neighbour outside
                // the edge region.
                if (_edgeMap[i,j] && hasAdjacentEdge(i,j))
                {
                    points.Add( new Vector2(i,j));
                    hits[i,j] = true;
                }
            }
        }

        List<Vector2> line = new List<Vector2>();

        // The walk starts at the first boundary cell in scan order, with the lowest x and then the
        // lowest y; it needs at least one boundary cell, because an empty points list throws here.
        line.Add(points[0]);
        int index = 0;
        // Depth-first walk: the first unvisited boundary cell among the eight neighbours of
        // line[index] is appended and becomes current; when there is none, index steps back one
        // entry, and the walk ends when index drops below zero.
        while (index >= 0)
        {
            bool bMax = false;
            for (int i = 0; i < vectors.Count; i++)
            {
                Vector2 pos = line[index] + vectors[i];
                if (hits[(int)pos.x, (int)pos.y] == true)
                {
                    index = line.Count;
                    line.Add(pos);
                    hits[(int)pos.x, (int)pos.y] = false;
                    bMax = true;
                    break;
                }
            }

            if (bMax == false)
            {
                index--;
            }
        }

        _cameraLimits = new List<Vector2>();
		LineRenderer lr = GetComponent<LineRenderer>();
		if(lr)
		{
			lr.positionCount = line.Count;
		}

        // The first point treats the last as the one behind it, and the last treats the first as
        // next, so the outline is closed.
        for (int i = 0; i < line.Count; i++)
        {
            int behind = (i <= 0 ? line.Count - 1 : i - 1);
            int next = (i >= line.Count - 1 ? 0 : i + 1);
            Vector2 dirBehind = line[behind] - line[i];
            Vector2 dirNext = line[i] - line[next];

            // Sums the right-hand perpendiculars of both segments and moves the point half a cell
            // along the result; with pieceSize 10 and cells (4,5), (5,5), (6,5), both
            // perpendiculars are (0,1), so the point becomes (50, 55).
            _cameraLimits.Add(line[i] * pieceSize + (new Vector2(dirBehind.y, -dirBehind.x) + new Vector2(dirNext.y, -dirNext.x)).normalized * (pieceSize / 2));

			if(lr)
			{
				// The map's y axis becomes world z, and the line is drawn 2 units above the
				// ground.
				lr.SetPosition(i, new Vector3( _cameraLimits[i].x, 2f, _cameraLimits[i].y));
			}
        }
    }

    private void createMinimapEdges()
    {
        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                // Out-of-bounds cells count as filled, so a corner cell starts with 5 of its 9
                // already counted.
                int closed = getAdjacentFilledCount(x, y, _map, 1);

                // Together the two skips exclude counts 5 to 9, so only cells with 0 to 4 filled
                // cells in their 3x3 block are marked.
                if ( closed <= 8 && closed > 4)
                {
                    continue;
                }

                if (closed >= 8)
                {
                    continue;
                }

				_edgeMap[x, y] = true;
            }
        }
    }

    /// <summary>
    /// Checks the size-by-size block that starts at (x, y) and extends toward higher indices; there
    /// is no bounds check, so x + size and y + size must stay within the map.
    /// </summary>
    public bool hasSpace(int x, int y, int size)
    {
        for (int y2 = y; y2 < y + size; y2++)
        {
            for (int x2 = x; x2 < x + size; x2++)
            {
                if ( _openMap[x2, y2] == false )
                {
                    return false;
                }
            }
        }

        return true;
    }

    public int getMapPieceSize()
    {
        return pieceSize;
    }

	public void generateCollectibles()
	{
        CollectibleSpawn[] collectibles = ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).getCollectibles(GameData.Instance.getSessionLevel());

		for (int x = 0; x < _maxWidth; x++)
		{
			for (int y = 0; y < _maxHeight; y++)
			{
                // Only cells whose whole 3x3 block is true in _openMap qualify; out-of-bounds
                // neighbours also count toward the nine.
                if (getAdjacentFilledCount(x, y, _openMap, 1) == 9)
                {
                    CollectibleSpawn selected = null;

    				if ( collectibles.Length > 0 && Random.value < collectiblePercentage )
                    {
                        // Random.value can be exactly 1, so scaling by 0.99 keeps the index below
                        // Length; with a Length of 4 and a value of 1, 3.96 truncates to 3.
                        selected = collectibles[(int)(Random.value * 0.99f * collectibles.Length)];
                    }

                    // Null when the chance roll failed or the list was empty.
                    if (selected)
                    {
                        selected.spawnCollectibles( DecoContainer.transform, new Vector3(x * pieceSize, 0, y * pieceSize) );
                    }

                }
			}
		}
	}

    public void replaceOpenPieces()
    {
		List<LevelPiece> replacements = new List<LevelPiece>();
        List<LevelPiece> temp = new List<LevelPiece>( ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).getReplacements(GameData.Instance.getSessionLevel()) );

        // The pool size is the larger of 3 and a quarter of the candidates: 10 candidates give 3
        // and 20 give 5; fewer than 3 candidates means nothing is replaced.
        int max = Mathf.Max(3, temp.Count / 4);
        if ( temp.Count < max )
        {
            return;
        }

        // Draws distinct replacements at random, removing each from temp so it cannot be drawn
        // twice.
        for (int i = 0; i < max; i++)
        {
			int index = Random.Range(0, temp.Count);
			replacements.Add( temp[index] );
			temp.RemoveAt(index);
		}

        for (int x = 0; x < _maxWidth; x++)
		{
			for (int y = 0; y < _maxHeight; y++)
			{
				if (Random.value > replacementPercentage)
				{
					continue;
				}

				int index = (int)(Random.value * 0.99f * replacements.Count);
				LevelPiece temp2 = replacements[index];
				// hasSpace tests a width-by-width square, while placePiece marks width by height.
				if (_openMap[x, y] && hasSpace(x, y, temp2.width))
                {
					// Each drawn replacement is placed at most once, with a random rotation and
					// the old pieces destroyed, and the method stops once the pool is empty.
					replacements.RemoveAt(index);
					placePiece(x, y, temp2, -1, true);

					if (replacements.Count == 0)
					{
						return;
					}
				}

			}
		}
    }

	private void placeCustomPieces()
	{
		Mission m = GameData.Instance.GetCurrentMission();
		if (m)
		{
			// Mission positions are cell offsets from the map centre; on a 40 by 40 map, an offset
			// of (-3, 2) places the piece at cell (17, 22).
			Vector2 center = GameData.Instance.getSessionMapSize() * 0.5f;
			List<CustomLevelPiece> pieces = m.levelPieces;

			for (int i = 0; i < pieces.Count; ++i)
			{
				placePiece(center.x + pieces[i].position.x, center.y + pieces[i].position.y, pieces[i].levelPiece, pieces[i].angle, pieces[i].destroyOldPiece);
			}
		}
	}

    private void placePiece(float x, float y, LevelPiece levelPiece, float rotation, bool destroyOldPiece )
    {

        // The 0.99 extends the footprint to cover a fractional start: x = 3 with width 2 marks
        // columns 3 and 4, while x = 3.5 marks columns 3, 4 and 5.
        for (int i = (int)x; i < (int)(x + levelPiece.width + 0.99f); i++)
        {
            for (int j = (int)y; j < (int)(y + levelPiece.height + 0.99f); j++)
            {
                // The footprint becomes filled and no longer open, so later spawns and decorations
                // avoid it and no second replacement can overlap it.
                _openMap[i, j] = false;
                _map[i, j] = true;
                // The old piece is destroyed only when both the caller and the piece ask for it.
                if ( destroyOldPiece && levelPiece.destroyOldPiece && _pieces[i, j] != null )
                {
                    GameObject.Destroy(_pieces[i, j].gameObject);
                }
            }
        }

        var piece = GameObject.Instantiate(levelPiece.gameObject, LevelContainer.transform, true);
        _ContainerMaxItems++;
        if (_ContainerMaxItems > MaxItemsPerContainer)
        {
            var c = GameObject.Instantiate(container);
            LevelContainer = c;
            _ContainerMaxItems = 0;
        }
      
        // A non-negative angle is used as given; otherwise square pieces take any quarter turn,
        // while other pieces turn only 0 or 180 degrees so their footprint stays aligned with the
        // cells marked above.
        if (rotation >= 0)
        {
            piece.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
        }
        else
        if (levelPiece.width == levelPiece.height)
        {
            piece.transform.rotation = Quaternion.AngleAxis( Random.Range(0, 4) * 90, Vector3.up);
        }
        else
        {
            piece.transform.rotation = Quaternion.AngleAxis(Random.Range(0, 2) * 180, Vector3.up);
        }
        // Centres the piece over its footprint; with pieceSize 10, x = 4 and width 2, this gives
        // 40 + 5 = 45, midway between cells 4 and 5.
        piece.transform.position = new Vector3(x * pieceSize + (levelPiece.width - 1f) * pieceSize / 2f, 0, y * pieceSize + (levelPiece.height - 1f) * pieceSize / 2f);

    }

    public void createDecos()
    {
        List<Collider> collidersToToggleLater = new List<Collider>();

		AmbientSpecs specs = ListConfig<LevelSpecs, PlanetIds>.getSpecs(GameData.Instance.getSessionPlanet()).getRandomAmbientEffect();
		if ( specs != null && specs.effect)
		{
            GameObject.Instantiate(specs.effect);
		}

        DecoPiece[] decos = ListConfig<LevelSpecs, PlanetIds>.getSpecs( GameData.Instance.getSessionPlanet()).getDecos(GameData.Instance.getSessionLevel());

        if (decos.Length == 0)
        {
            return;
        }

        // Sum of the weights, used to scale the weighted roll below.
        float totalWeight = 0;

        foreach (DecoPiece deco in decos)
        {
            totalWeight += deco.weight;
        }

        float decoPercentageValue = decoPercentage;
        // if theres a level specific decoPercentage value, apply it
        if (GameData.Instance.getSessionLevelDecoPercentage() >= 0) {
            decoPercentageValue = GameData.Instance.getSessionLevelDecoPercentage();
        } else if (GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel())) // boss levels use a quarter of the default value
        {
            decoPercentageValue *= 0.25f;
        }


        for (int x = 0; x < _maxWidth; x++)
        {
            for (int y = 0; y < _maxHeight; y++)
            {
                // Needs an empty 3x3 block in _map, which by now also excludes spawn areas and
                // placed pieces.
                if (getAdjacentFilledCount(x, y, _map, 1) == 0 && Random.value < decoPercentageValue)
                {
                    // Weighted pick: with weights 1 and 3, the total is 4; a roll of 2.5 passes 1
                    // and stops at 4, giving index 1; if no threshold is reached, index stays 0.
                    float hit = totalWeight * Random.value;
                    float test = 0;
                    int index = 0;
                    for (int i = 0; i < decos.Length; i++)
                    {
                        test += decos[i].weight;
                        if (hit <= test)
                        {
                            index = i;
                            break;
                        }
                    }
                    Vector3 position = new Vector3(x * pieceSize, 0, y * pieceSize);
                    // Offsets the position by up to half a cell either way on each axis.
                    position.x += Random.value * (pieceSize) - (pieceSize / 2);
                    position.z += Random.value * (pieceSize) - (pieceSize / 2);
                    GameObject piece = GameObject.Instantiate( decos[index].gameObject, position, Quaternion.identity );

                    // These colliders are enabled a frame later; GetComponentsInChildren includes
                    // the root, so the root's own colliders appear in the list twice.
                    collidersToToggleLater.AddRange(piece.GetComponents<Collider>()) ;
                    collidersToToggleLater.AddRange(piece.GetComponentsInChildren<Collider>()) ;

				    float scale = Random.Range(decos[index].minScale, decos[index].maxScale);
				    piece.transform.localScale = new Vector3(scale, scale, scale);
				    piece.transform.rotation = Quaternion.AngleAxis(Random.value * 360, Vector3.up);

                    piece.transform.SetParent(DecoContainer.transform);

                    addDecoChildren(piece.GetComponent<DecoPiece>(), 1, decos[index].maxChildDepth);
					
					// A decoration with any collider marks its cell as no longer open for later
					// _openMap readers such as generateCollectibles.
					if(piece.GetComponentInChildren<Collider>())
					{
						_openMap[x, y] = false;
					}

                }
            }
        }

        // Only direct children are visited; child decorations are reached too, because
        // addDecoChildren parents them directly to DecoContainer.
        foreach(Transform child in DecoContainer.transform)
        {
            MeshFilter m = child.GetComponentInChildren<MeshFilter>();
            if(m != null)
            {
                // Reading mesh gives this filter its own mesh instance, so the bounds change does
                // not alter the shared asset.
                Mesh innerMesh = m.mesh;
                Vector3 newBoundsCenter = Vector3.zero;
                // The size grows by the mesh height in x and z, and the centre is moved down; with
                // a size of (2,4,2) and a scale of 0.5, scaleFactor is 2, giving a size of
                // (6,10,6) and a centre of (0,-3,0).
                Vector3 newBoundsSize = innerMesh.bounds.size;
                newBoundsSize += Vector3.forward * innerMesh.bounds.size.y;
                newBoundsSize += Vector3.right * innerMesh.bounds.size.y;

                float scaleFactor = 1 / child.localScale.x;

                newBoundsCenter -= Vector3.up * scaleFactor * 3f/2f;
                newBoundsSize += Vector3.up * scaleFactor * 3f;

                innerMesh.bounds = new Bounds( newBoundsCenter, newBoundsSize);
            }
        }

        StartCoroutine(TurnOnCollidersOnDecos(collidersToToggleLater));
    }

    /// <summary>
    /// Waits one frame before enabling the collected colliders, and only then initialises the
    /// pathfinder, so it starts with those colliders active.
    /// </summary>
    IEnumerator TurnOnCollidersOnDecos( List<Collider> listOfDecosColliders )
    {
        yield return null;

        for( int i = 0; i < listOfDecosColliders.Count; i++)
        {
            listOfDecosColliders[i].enabled = true;
        }
        Pathfinder.Instance.init();
    }

	public void addDecoChildren(DecoPiece deco, int depth, int endDepth)
	{
		// Recursion ends past endDepth; with maxChildDepth 2 and maxChildren 3, a decoration can
		// get up to 3 children and 9 grandchildren.
		if (depth > endDepth)
		{
			return;
		}

        int children = deco.maxChildren;
        Transform parent = DecoContainer.transform;
        for (int i = 0; i < children; i++)
        {
            // Picks a point childDistance away from the parent in a random horizontal direction.
            Vector3 position = deco.gameObject.transform.position + (Quaternion.AngleAxis(Random.value * 360, Vector3.up) * Vector3.forward * deco.childDistance);          

			// Adding half a cell before dividing rounds to the nearest cell, since cells are
			// centred on multiples of pieceSize; with pieceSize 10, x = 14 maps to cell 1 and x =
			// 16 maps to cell 2.
			if (_map[ (int)((position.x + pieceSize/2) / (float)pieceSize), 
						(int)((position.z + pieceSize/2) / (float)pieceSize) ])
			{
				continue;
			}

			GameObject child = GameObject.Instantiate(deco.childObjects[(int)(Random.value * 0.99f * deco.childObjects.Length)].gameObject);

			child.transform.SetParent(parent);

            // Uses the parent's scale range divided by depth + 1, so direct children are at most
            // half size and grandchildren a third.
            float scale = Random.Range(deco.minScale, deco.maxScale) / (depth + 1);
			child.transform.localScale = new Vector3(scale, scale, scale);
			child.transform.rotation = Quaternion.AngleAxis(Random.value * 360, Vector3.up);
			child.transform.position = position;

			addDecoChildren(child.GetComponent<DecoPiece>(), depth + 1, endDepth);
		}
	}

    private SpawnPosition addSpawn(SpawnType type, int x, int y)
    {
		// Creates a named GameObject carrying the spawn type at the cell's world position,
		// parented under spawnContainer.
		GameObject newSpawn = new GameObject ("Spawn_" + type + "_" + x + "_" + y);	
        var sp = newSpawn.AddComponent<SpawnPosition>();
        sp.type = type;
		newSpawn.transform.position = new Vector3(x * pieceSize, 0, y * pieceSize);
		newSpawn.transform.SetParent(spawnContainer.transform);
        return sp;
    }

    /// <summary>
    /// Sets a (2*size+1)-square block around the cell; the bounds test uses &gt; 0, so row 0 and
    /// column 0 are never written.
    /// </summary>
    private void markMapPosition(int xP, int yP, int size, bool value)
    {
        for ( int x = xP - size; x <= xP + size; x++)
        {
            for (int y = yP - size; y <= yP + size; y++)
            {
                if (x > 0 && x < _map.GetLength(0) && y > 0 && y < _map.GetLength(1))
                {
                    _map[x, y] = value;
                }
            }
        }
    }

    public bool hasCloseSpawn(SpawnType type, Vector3 position, float distance)
    {
        foreach ( SpawnPosition spawn in _spawns )
        {
            // Compares only spawns of the same type and uses a strict distance, so a spawn exactly
            // at the limit does not count as close.
            if (spawn.type == type && Vector3.Distance(position, spawn.gameObject.transform.position) < distance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a list of points around the map that are considered spawnable for enemies
    /// </summary>
    public List<Vector3> getSpawns(int spawnSize = 2, int minDistanceFromPlayer = 5)
    {
        // NameToLayer returns a layer index to compare with gameObject.layer; the sphere cast has
        // no mask, so a spot is rejected when anything else, such as a decoration collider, is hit
        // before the terrain plane.
        int mask = LayerMask.NameToLayer("TerrainPlane");
        List<Vector3> posSpawns = new List<Vector3>();

        for (int x = 0; x < _maxWidth; x++)
        {
            for (int y = 0; y < _maxHeight; y++)
            {
                // With the default spawnSize of 2, the whole 5x5 block around the cell must be
                // empty.
                if (getAdjacentFilledCount(x, y, _map, spawnSize) == 0)
                {
                    Vector3 position = new Vector3(x * pieceSize, 0, y * pieceSize);

                    if (!hasCloseSpawn(SpawnType.SPAWN_PLAYER, position, minDistanceFromPlayer * pieceSize))
                    {
                        RaycastHit hit;

                        if (Physics.SphereCast(position + Vector3.up * 20, spawnSize, Vector3.down, out hit))
                        {
                            if (hit.collider.gameObject.layer == mask)
                            {
                                posSpawns.Add(position);
                            }
                        }
                    }
                }
            }
        }

        return posSpawns;
    }

    public void generateSpawns()
    {
        bool bFirst = false;
        List<Vector2> posSpawns = new List<Vector2>();
        for (int x = 0; x < _maxWidth; x++)
        {
            for (int y = 0; y < _maxHeight; y++)
            {
                // Looks for the player spawn only until one is found.
                if (bFirst == false)
                {
                    for (int i = -1; i <= 1 && bFirst == false; i++)
                    {
                        for (int j = -1; j <= 1 && bFirst == false; j++)
                        {
                            // The nine probes are the centre shifted by minus, zero or plus x and
                            // y; at x = 0 and y = 0 all nine are the centre itself, and they move
                            // outward as the loops advance; the first free probe becomes the
                            // player spawn, and its 3x3 block is marked filled.
                            int newX = _maxWidth / 2 + i * x;
                            int newY = _maxHeight / 2 + j * y;

                            if (_map[newX, newY] == false)
                            {
                                bFirst = true;
                                _spawns.Add(addSpawn(SpawnType.SPAWN_PLAYER, newX, newY));
                                markMapPosition(newX, newY, 1, true);
                            }
                        }
                    }
                }

                // Objective candidates need an empty 5x5 block and must be at least five cells
                // from any player spawn found so far.
                if (getAdjacentFilledCount(x, y, _map, 2) == 0)
                {
                    Vector3 pos3d = new Vector3( x * pieceSize, 0, y * pieceSize);

                    if ( hasCloseSpawn(SpawnType.SPAWN_PLAYER, pos3d, 5 * pieceSize) == false)
                    {
                        posSpawns.Add( new Vector2( x, y ) );
                    }
                }
            }
        }

		// Without a current mission, the campaign's first mission is set so that objectives exist.
		if ( GameData.Instance.GetCurrentMission() == null )
		{
			GameData.Instance.setSessionDataForLevel(0, GameData.Instance.getCampaign().GetFirstMission(), null);
		}

		List<Objective> objectives = GameData.Instance.GetCurrentMission().Objectives;
        // Snapshots taken so that each retry below starts from the same candidates, spawns and
        // map.
        var tpposSpawns = new List<SpawnPosition>( _spawns);
        var tpPosSpawns = new List<Vector2>(posSpawns);
        var temp = (bool[,])_map.Clone();
        var b = false;
        // Tries spacing objectives 5 cells apart, then 4, then 3, restarting every objective
        // whenever one cannot be placed.
        for ( int minDist = 5; minDist >= 3 && b == false; minDist-- )
        {
			posSpawns = new List<Vector2>(tpPosSpawns);
            _spawns = new List<SpawnPosition>(tpposSpawns);
            _map = (bool[,])temp.Clone();
            b = true;

            for (int i = 0; i < objectives.Count && b != false; i++)
            {
				if(objectives[i].ObjectiveGameObject == null)
				{
					objectives[i].CreateObjective();
				}

                // Objectives without a spawn position are skipped, so if none need one, b stays
                // true after the first pass.
                if (objectives[i].Handler.HasSpawnPosition() == false)
                {
                    continue;
                }

                b = false;
                // Draws candidates at random and discards each one whether or not it is used, so
                // the loop ends when one fits or the list runs out.
                while (posSpawns.Count > 0 && b == false)
                {
                    int position = UnityEngine.Random.Range(0, posSpawns.Count);
                    Vector2 mapPos = posSpawns[position];
                    Vector3 pos3d = new Vector3(mapPos.x * pieceSize, 0, mapPos.y * pieceSize);

                    if (hasCloseSpawn(SpawnType.SPAWN_OBJECTIVE, pos3d, minDist*pieceSize) == false)
                    {
						_spawns.Add(addSpawn(SpawnType.SPAWN_OBJECTIVE, (int)mapPos.x, (int)mapPos.y));
						markMapPosition((int)mapPos.x, (int)mapPos.y, 1, true);
                        b = true;
                    }

                    posSpawns.RemoveAt(position);
                }
            }
        }

        // Reached only when even 3-cell spacing could not place every objective.
        if (b == false)
        {
            Debug.LogError("No more positions left for quests spawns.");
        }
    }

    public void cullSpawns()
    {
		for( int i = 0; i < _spawns.Count; i++ )
        {
        }
    }

    public void constructMap()
    {
        for (int x = 0; x < _maxWidth; x++)
        {
            for (int y = 0; y < _maxHeight; y++)
            {
                // Wall cells get a fully closed piece and join the queue so that their neighbours
                // are filled from them.
                if (_map[x, y])
                {
                    var c = new Connections();
                    c.top = PieceConnection.CLOSED;
                    c.right = PieceConnection.CLOSED;
                    c.left = PieceConnection.CLOSED;
                    c.bottom = PieceConnection.CLOSED;

                    var piece = getPiece(c);

                    var lvlp = piece.GetComponent<LevelPiece>();
                    lvlp.x = x;
                    lvlp.y = y;
                    _openPieces.Add(lvlp);
                    _pieces[lvlp.x, lvlp.y] = lvlp;
                    piece.transform.position = new Vector3(x * pieceSize, 0, y * pieceSize);
                }
                else if (getAdjacentFilledCount(x, y, _map, 1) == 0)
                {
                    var c = new Connections();
                    c.top = PieceConnection.OPEN;
                    c.right = PieceConnection.OPEN;
                    c.left = PieceConnection.OPEN;
                    c.bottom = PieceConnection.OPEN;

                    var piece = getPiece(c);

                    var lvlp = piece.GetComponent<LevelPiece>();
                    lvlp.x = x;
                    lvlp.y = y;
                    // open fields stil need pieces to fill the empty spots for easening out the map, but don't save them to _pieces list
                    _pieces[lvlp.x, lvlp.y] = lvlp;
                    _openMap[x, y] = true;
                    piece.transform.position = new Vector3(x * pieceSize, 0, y * pieceSize);
                }
            }
        }
    }

    public void cleanMap()
    {
        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                // Removes only wall pieces whose whole 5x5 block is filled (out-of-bounds counts
                // as filled), so walls within two cells of open ground keep their pieces.
                if (_map[x, y] && getAdjacentFilledCount(x, y, _map, 2) >= 25)
                {
                    GameObject.Destroy(_pieces[x, y].gameObject);
                    _pieces[x, y] = null;
                }
            }
        }
    }

    private void createPieceNeighbours(LevelPiece piece)
    {

        var list = new Vector2[4] {
            new Vector2(piece.x, piece.y + 1),
            new Vector2(piece.x + 1, piece.y),
            new Vector2(piece.x - 1, piece.y),
            new Vector2(piece.x, piece.y - 1)
        };

        foreach (var pos in list)
        {
            // The candidate is a grid position; cells outside the grid are skipped.
            if (pos.x >= _maxWidth || pos.y >= _maxHeight || pos.x < 0 || pos.y < 0)
            {
                continue;
            }

            // Cells that already have a piece are left alone, so each cell is filled once.
            if (_pieces[(int)pos.x, (int)pos.y] != null)
            {
                continue;
            }

            var connectionReqs = findReqs((int)pos.x, (int)pos.y);
            var newPiece = getPiece(connectionReqs);

            if (newPiece != null)
            {
                var lvlp = newPiece.GetComponent<LevelPiece>();
                lvlp.x = (int)pos.x;
                lvlp.y = (int)pos.y;
                _openPieces.Add(lvlp);
                _pieces[lvlp.x, lvlp.y] = lvlp;
                newPiece.transform.position = new Vector3(lvlp.x * pieceSize, 0, lvlp.y * pieceSize);
            }
            else
            {
                // When nothing fits the requirements, the requirements are replaced with all-open
                // sides and the cell is filled from those.
                Debug.LogWarning("No piece was added to " + pos + ". PANIC! Just fill it with a plane.");
                connectionReqs.top = PieceConnection.OPEN;
                connectionReqs.right = PieceConnection.OPEN;
                connectionReqs.left = PieceConnection.OPEN;
                connectionReqs.bottom = PieceConnection.OPEN;

                newPiece = getPiece(connectionReqs);
                var lvlp = newPiece.GetComponent<LevelPiece>();
                lvlp.x = (int)pos.x;
                lvlp.y = (int)pos.y;
                _openPieces.Add(lvlp);
                _pieces[lvlp.x, lvlp.y] = lvlp;
                newPiece.transform.position = new Vector3(lvlp.x * pieceSize, 0, lvlp.y * pieceSize);

            }
        }
    }

    private Connections findReqs(int x, int y)
    {
        var cnt = new Connections();

        // Per side: off the grid gives CLOSED; an existing neighbour gives its facing connection;
        // an empty neighbour gives enum value 0, which isConnectionAllowed treats specially.
        cnt.top = y + 1 < _maxHeight ? _pieces[x, y + 1] != null ? _pieces[x, y + 1].connections.bottom : 0 : PieceConnection.CLOSED;
        cnt.right = x + 1 < _maxWidth ? _pieces[x + 1, y] != null ? _pieces[x + 1, y].connections.left : 0 : PieceConnection.CLOSED;
        cnt.left = x - 1 >= 0 ? _pieces[x - 1, y] != null ? _pieces[x - 1, y].connections.right : 0 : PieceConnection.CLOSED;
        cnt.bottom = y - 1 >= 0 ? _pieces[x, y - 1] != null ? _pieces[x, y - 1].connections.top : 0 : PieceConnection.CLOSED;

        return cnt;
    }

    /// <summary>
    /// One quarter turn: left moves to top, top to right, right to bottom and bottom to left;
    /// getPiece pairs each call with a further 90 degrees.
    /// </summary>
    private Connections rotateConnections(Connections c)
    {
        var ret = new Connections();
        ret.top = c.left;
        ret.right = c.top;
        ret.left = c.bottom;
        ret.bottom = c.right;
        return ret;
    }

    private bool isConnectionMatch(PieceConnection c1, PieceConnection c2)
    {
        // Each value matches itself, except that 2 matches MIDDLE_RIGHT and 3 matches MIDDLE_LEFT;
        // values outside 0 to 4 index past the array and throw.
        PieceConnection[] conn = new PieceConnection[5];
        for (int i = 0; i < conn.Length; i++)
        {
            conn[i] = (PieceConnection)i;
        }

        conn[2] = PieceConnection.MIDDLE_RIGHT;
        conn[3] = PieceConnection.MIDDLE_LEFT;

        return conn[(int)c1] == c2;
    }

    private bool isConnectionAllowed(Connections required, Connections attempted)
    {
        // A fully closed piece is accepted wherever at least three required sides are closed.
        if (countConnections(attempted, PieceConnection.CLOSED) == 4 && countConnections(required, PieceConnection.CLOSED) >= 3)
        {
            return true;
        }

        // Otherwise, each side must match, or be unconstrained (0) and faced by a side that is not
        // closed.
        if ((isConnectionMatch(attempted.top, required.top) || (required.top == 0 && attempted.top != PieceConnection.CLOSED)) &&
          (isConnectionMatch(attempted.right, required.right) || (required.right == 0 && attempted.right != PieceConnection.CLOSED)) &&
          (isConnectionMatch(attempted.left, required.left) || (required.left == 0 && attempted.left != PieceConnection.CLOSED)) &&
          (isConnectionMatch(attempted.bottom, required.bottom) || (required.bottom == 0 && attempted.bottom != PieceConnection.CLOSED)))
        {
            return true;
        }

        return false;
    }

    private int countConnections(Connections conn, PieceConnection target)
    {
        int c = 0;

        if (conn.top == target) c++;
        if (conn.left == target) c++;
        if (conn.right == target) c++;
        if (conn.bottom == target) c++;

        return c;
    }

    private GameObject getPiece(Connections req)
    {
        var ret = new List<LevelPiece>();
        var pieces = ListConfig<LevelSpecs, PlanetIds>.getSpecs( GameData.Instance.getSessionPlanet() ).getPieces(GameData.Instance.getSessionLevel());

        foreach (var piece in pieces)
        {
            // These lists live on the configured piece components and are rebuilt on every call,
            // so they only describe the latest request.
            piece.possibleRotations.Clear();
            piece.rotatedConnections.Clear();

            int rotation = 0;
            var currentConnections = piece.connections;
            // Tests the piece at 0, 90, 180 and 270 degrees, keeping each allowed rotation
            // together with its rotated connections.
            do
            {
                if (isConnectionAllowed(req, currentConnections))
                {
                    piece.rotatedConnections.Add(currentConnections);
                    piece.possibleRotations.Add(rotation);
                }

                currentConnections = rotateConnections(currentConnections);
                rotation += 90;
            } while (rotation < 360);

            if (piece.rotatedConnections.Count > 0)
            {
                ret.Add(piece);
            }
        }

        if (ret.Count == 0)
        {
            Debug.LogWarning("No compatible pieces were found for " + req);
            return null;
        }

        // Both random indexes use the 0.99 factor so that a roll of exactly 1 stays in range.
        var retItem = ret[(int)(UnityEngine.Random.value * 0.99f * ret.Count)];
        var temp = GameObject.Instantiate(retItem.gameObject);
        var rotationIndex = (int)(UnityEngine.Random.value * 0.99f * retItem.possibleRotations.Count);
        temp.transform.rotation = Quaternion.Euler(0, retItem.possibleRotations[rotationIndex], 0);
        // Stores the rotated connections on the instance, so findReqs for later neighbours reads
        // the sides as they face in the world.
        temp.GetComponent<LevelPiece>().connections = retItem.rotatedConnections[rotationIndex];

        temp.transform.SetParent(LevelContainer.transform, true);
        _ContainerMaxItems++;
        if (_ContainerMaxItems > MaxItemsPerContainer)
        {
            var c = GameObject.Instantiate(container);
            LevelContainer = c;
            _ContainerMaxItems = 0;
        }

        return temp;
    }

    public void randomFillBaseMap()
    {
        _map = new bool[_maxWidth, _maxHeight];
        _openMap = new bool[_maxWidth, _maxHeight];
        _edgeMap = new bool[_maxWidth, _maxHeight];
		int midWidth = _maxWidth / 2;
		int midHeight = _maxHeight / 2;

        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                // The outer two rings are walls; with a width of 40, columns 0, 1, 38 and 39 are
                // filled.
                if (x <= 1 || y <= 1 || x >= _maxWidth - 2 || y >= _maxHeight - 2)
                {
                    _map[x, y] = true;
                }
                else
                {
                    // All three branches clear the cell, so the whole interior starts empty.
                    if (Mathf.Abs(midWidth - x) < openWidth)
                    {
                        _map[x, y] = false;
                    }
                    else if (Mathf.Abs(midHeight - y) < openHeight)
                    {
                        _map[x, y] = false;
                    }
                    else
                    {
                        _map[x, y] = false;
                    }
                }
            }
        }
    }
    
    public void randomFillMap()
    {
        _map = new bool[_maxWidth, _maxHeight];
		_openMap = new bool[_maxWidth, _maxHeight];
        _edgeMap = new bool[_maxWidth, _maxHeight];
		int midWidth = _maxWidth / 2;
		int midHeight = _maxHeight / 2;

        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                if (x <= 1 || y <= 1 || x >= _maxWidth - 2 || y >= _maxHeight - 2)
                {
                    _map[x, y] = true;
                }
                else
                {
                    // Cells within openWidth of the middle column or openHeight of the middle row
                    // stay open, forming a cross through the centre.
                    if (Mathf.Abs(midWidth - x) < openWidth)
                    {
                        _map[x, y] = false;
                    }
                    else if (Mathf.Abs(midHeight - y) < openHeight)
                    {
                        _map[x, y] = false;
                    }
                    else
                    {
                        // Every other interior cell becomes a wall with probability
                        // wallPercentage.
                        _map[x, y] = (wallPercentage > Random.value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts filled cells in the (2*dist+1) square centred on (x, y), including the centre; cells
    /// outside _maxWidth by _maxHeight count as filled, so the result ranges from 0 to 9 for dist 1
    /// and from 0 to 25 for dist 2.
    /// </summary>
    public int getAdjacentFilledCount( int x, int y, bool[,] map, int dist = 1)
    {
        int ret = 0;

        for (int tmpX = x - dist; tmpX <= x + dist; tmpX++)
        {
            for (int tmpY = y - dist; tmpY <= y + dist; tmpY++)
            {
                if (tmpX < 0 || tmpY < 0 || tmpX >= _maxWidth || tmpY >= _maxHeight)
                {
                    ret++;
                }
                else if ( map[tmpX, tmpY] )
                {
                    ret++;
                }
            }
        }

        return ret;
    }

    public bool[,] getExplorableMap()
    {
        return _edgeMap;
    }

    /// <summary>
    /// A cell is a wall only if at least 6 of its 9 cells are filled, one more than in reduceNoise,
    /// so a wall tip with exactly 5 becomes open.
    /// </summary>
    public void dilateMap()
    {
        var temp = new bool[_maxWidth, _maxHeight];
        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                if (getAdjacentFilledCount(x, y, _map) < 6)
                {
                    temp[x, y] = false;
                }
                else
                {
                    temp[x, y] = true;
                }
            }
        }

        _map = temp;
    }

    /// <summary>
    /// Majority rule: a cell becomes a wall when at least 5 of its 9 cells are filled; writing into
    /// temp makes every cell read the previous pass.
    /// </summary>
    public void reduceNoise()
    {
        bool[,] temp = new bool[_maxWidth, _maxHeight];
        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                if (getAdjacentFilledCount(x, y, _map) < 5)
                {
                    temp[x, y] = false;
                }
                else
                {
                    temp[x, y] = true;
                }
            }
        }

        _map = temp;
    }

    private void removeUnreachableAreas()
    {
        bool[,] checkMap = new bool[_maxWidth, _maxHeight];

        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                // Walls are copied in as already visited, so the fill only spreads through open
                // cells.
                checkMap[x, y] = _map[x, y];
            }
        }

        var next = new List<Vector2>();
        int last = 0;
        int atX = 0;
        int atY = 0;

        // The fill starts at the centre; if the centre is a wall, nothing is visited and every
        // open cell becomes a wall.
        next.Add(new Vector2(_maxWidth / 2, _maxHeight / 2));

        // Pops from the end of the list, so the fill is depth-first over the four orthogonal
        // neighbours.
        while (next.Count > 0)
        {
            last = next.Count - 1;
            atX = (int)next[last].x;
            atY = (int)next[last].y;

            next.RemoveAt(last);

            if (checkMap[atX, atY])
            {
                continue;
            }

            checkMap[atX, atY] = true;

            // The lower limits are > 1, so row 0 and column 0 are never pushed.
            if (atX > 1)
            {
                next.Add(new Vector2(atX - 1, atY));
            }

            if (atX < _maxWidth - 1)
            {
                next.Add(new Vector2(atX + 1, atY));
            }

            if (atY > 1)
            {
                next.Add(new Vector2(atX, atY - 1));
            }

            if (atY < _maxHeight - 1)
            {
                next.Add(new Vector2(atX, atY + 1));
            }
        }

        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                // Open cells the fill never reached are filled in.
                if (checkMap[x, y] == false)
                {
                    _map[x, y] = true;
                }
            }
        }
    }

    public void printMap(bool[,] map)
    {

        // Builds one line per y row, with x for filled cells and o for empty ones.
        var temp = string.Empty;
        for (int y = 0; y < _maxHeight; y++)
        {
            for (int x = 0; x < _maxWidth; x++)
            {
                if (map[x, y])
                {
                    temp += "x";
                }
                else
                {
                    temp += "o";
                }
            }
            temp += "\n";
        }
    }
}
