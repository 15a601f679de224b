/*
 * Measures how much of the generated level's walkable map the player has visited. Start copies the
 * level generator's explorable grid into an int grid where 0 marks an unvisited walkable cell and
 * -1 a blocked one. Each frame, Update finds the player by tag, converts its x and z position into
 * cell indices by dividing by the map piece size, and marks that cell and its neighbours visited.
 * Progress is the visited share of walkable cells, and the area counts as finished once it reaches
 * areaRequirement.
 */
using UnityEngine;

public class ObjectiveExploreArea : MonoBehaviour {

    [Range(0, 1)]
    public float areaRequirement;
    public bool drawDebug;

    private GameObject _player;
    private bool[,] _area;
    /// <summary>
    /// Per cell: -1 blocked, 0 walkable but unvisited, 1 visited.
    /// </summary>
    private int[,] _exploredArea;
    private int _pieceSize;
    private float _progress;

    private void Start() {
        LevelGenerator levelGenerator = GameObject.Find("LevelController").GetComponent<LevelGenerator>();
        _area = levelGenerator.getExplorableMap();
        _exploredArea = new int[_area.GetLength(0), _area.GetLength(1)];

        int explorableCount = 0;
        int blockedCount = 0;
        for (int i = 0; i < _area.GetLength(0); i++) {
            for (int j = 0; j < _area.GetLength(1); j++) {
                if (_area[i, j]) {
                    _exploredArea[i, j] = 0;
                    explorableCount++;
                }
                else {
                    _exploredArea[i, j] = -1;
                    blockedCount++;
                }
            }
        }
        // World units covered by one grid cell, used both for position lookup and for the debug
        // lines.
        _pieceSize = levelGenerator.getMapPieceSize();
    }

    private void Update() {
        if (_player == null) {
            _player = GameObject.FindWithTag("Player");
        }
        else {
            float v = _player.transform.position.x;
            // The int cast truncates toward zero: x 37.5 with a piece size of 10 gives cell 3.
            int x = (int)(v / _pieceSize);
            v = _player.transform.position.z;
            int y = (int)(v / _pieceSize);
            areaExplored(x, y);
        }

        // Draws a cyan vertical line at every walkable cell and a green one over it at each
        // visited cell, each lasting 0.25 seconds.
        if (drawDebug) {
            for (int i = 0; i < _exploredArea.GetLength(0); i++) {
                for (int j = 0; j < _exploredArea.GetLength(1); j++) {
                    if (_exploredArea[i, j] >= 0) {
                        Debug.DrawLine(new Vector3(i * _pieceSize, 1, j * _pieceSize), new Vector3(i * _pieceSize, 3, j * _pieceSize), Color.cyan, 0.25f);
                    }
                    if (_exploredArea[i, j] == 1) {
                        Debug.DrawLine(new Vector3(i * _pieceSize, 1, j * _pieceSize), new Vector3(i * _pieceSize, 3, j * _pieceSize), Color.green, 0.25f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the 3x3 block around the cell, skipping indices off the grid and cells that are not 0
    /// (blocked or already visited). The whole grid is recounted only when something changed: 10
    /// visited out of 40 walkable cells gives 0.25.
    /// </summary>
    private void areaExplored(int x, int y) {
        bool changed = false;
        for (int i = x - 1; i <= x + 1; i++) {
            for (int j = y - 1; j <= y + 1; j++) {
                if (i >= 0 && j >= 0 && i < _exploredArea.GetLength(0) && j < _exploredArea.GetLength(1) && _exploredArea[i, j] == 0) {
                    _exploredArea[i, j] = 1;
                    changed = true;
                }
            }
        }
        if (changed) {
            int totalCount = 0;
            int exploredCount = 0;
            for (int k = 0; k < _exploredArea.GetLength(0); k++) {
                for (int l = 0; l < _exploredArea.GetLength(1); l++) {
                    if (_exploredArea[k, l] >= 0) {
                        totalCount++;
                    }
                    if (_exploredArea[k, l] == 1) {
                        exploredCount++;
                    }
                }
            }
            _progress = exploredCount / (float)totalCount;
        }
    }

    /// <summary>
    /// A progress of 1 meets any requirement in the allowed 0 to 1 range.
    /// </summary>
    public void complete() {
        _progress = 1f;
    }

    public GameObject getGameObject() {
        return base.gameObject;
    }

    /// <summary>
    /// Keeps rising past 1 once more than the required share is explored.
    /// </summary>
    public float getProgress() {
        return _progress / areaRequirement;
    }

    public bool isFailed() {
        return false;
    }

    public bool isFinished() {
        // Exactly reaching the requirement counts as finished.
        return _progress >= areaRequirement;
    }

    public bool shouldTarget() {
        return false;
    }

    public void adjustDifficulty(int level) {
    }
}
