using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 6: the game scene's level generator builds the first mission's map from the planet's level
/// assets (Config/Levels), and the pathfinder reads the built terrain, joined to the engine
/// stand-in as the game scene holds them. The piece prefabs are made here as the project's prefab
/// assets hold them: a LevelPiece with its connections and a collider (walls on the default layer,
/// ground on TerrainPlane).
/// </summary>
public class Job06_LevelGenerationTests
{
    const int PieceSize = 8;
    const PieceConnection O = PieceConnection.OPEN, C = PieceConnection.CLOSED;

    static void Piece(string name, PieceConnection top, PieceConnection right, PieceConnection bottom, PieceConnection left, bool wall)
    {
        var prefab = EngineLoop.CreatePrefab(name);
        var piece = prefab.AddComponent<LevelPiece>();
        piece.width = 1; piece.height = 1;
        piece.connections = new Connections { top = top, right = right, bottom = bottom, left = left };
        var box = prefab.AddComponent<BoxCollider>();
        box.size = wall ? new Vector3(PieceSize, 4, PieceSize) : new Vector3(PieceSize, 0.2f, PieceSize);
        box.center = wall ? new Vector3(0, 2, 0) : new Vector3(0, -0.1f, 0);
        prefab.layer = wall ? 0 : LayerMask.NameToLayer("TerrainPlane");
        Resources.Register("Levels/Pieces/" + name, prefab);
    }

    static void RegisterLevelPrefabs()
    {
        Piece("Open", O, O, O, O, false);
        Piece("Wall", C, C, C, C, true);
        Piece("Edge", C, O, O, O, false);
        Piece("Corner", C, C, O, O, false);
        Piece("Corridor", C, O, C, O, false);
        var rock = EngineLoop.CreatePrefab("Rock");
        var deco = rock.AddComponent<DecoPiece>();
        deco.weight = 1; deco.minScale = 1; deco.maxScale = 1;
        Resources.Register("Levels/Decos/Rock", rock);
        Job23_TutorialsTests.MakeNest(); // the first mission's objective
    }

    /// <summary>The game scene's level objects, after the planet popup has set the session.</summary>
    static LevelGenerator GameSceneLevel()
    {
        GameData.Instance.setSessionDataForLevel(0, GameData.Instance.getCampaign().GetFirstMission(), null);
        var pathGo = new GameObject("Pathfinder");
        pathGo.SetActive(false);
        var pathfinder = pathGo.AddComponent<Pathfinder>();
        pathfinder.nodeSize = 2; pathfinder.pieceSize = PieceSize; pathfinder.maxIterations = 5000;
        pathGo.SetActive(true);

        var go = new GameObject("LevelGenerator");
        go.SetActive(false);
        var level = go.AddComponent<LevelGenerator>();
        level.backgroundCamera = new GameObject("BackgroundCamera").AddComponent<Camera>();
        level.container = EngineLoop.CreatePrefab("LevelContainer");
        level.DecoContainer = new GameObject("Decos");
        level.spawnContainer = new GameObject("Spawns");
        level.pieceSize = PieceSize; level.iterations = 2;
        level.openWidth = 2; level.openHeight = 2;
        level.wallPercentage = 0.45f; level.decoPercentage = 0.2f;
        go.SetActive(true);
        return level;
    }

    static bool OnGround(Vector3 p) =>
        Physics.Raycast(new Vector3(p.x, 10, p.z), Vector3.down, out var hit, 20) && hit.collider.gameObject.layer == LayerMask.NameToLayer("TerrainPlane");

    [Fact]
    public void FirstMissionMapIsBuiltWithAPlayerSpawnAndPathsAroundWalls()
    {
        GameRun.Start(GameRun.NewProfileFolder());
        RegisterLevelPrefabs();
        var level = GameSceneLevel();
        EngineLoop.RunFrames(3);

        var pieces = Object.FindObjectsOfType<LevelPiece>();
        Assert.Contains(pieces, p => p.connections.top == C && p.connections.left == C && p.connections.right == C && p.connections.bottom == C);
        Assert.Contains(pieces, p => p.connections.top == O && p.connections.left == O && p.connections.right == O && p.connections.bottom == O);
        // Every map cell holds a piece, but the walls buried deep under other walls are removed.
        Assert.True(pieces.Length <= 14 * 14 && pieces.Length > 14 * 4);
        Assert.All(pieces, p => Assert.Equal(new Vector3(p.x * PieceSize, 0, p.y * PieceSize), p.transform.position));

        var spawns = level.spawnContainer.GetComponentsInChildren<SpawnPosition>();
        var player = Assert.Single(spawns, s => s.type == SpawnType.SPAWN_PLAYER).transform.position;
        Assert.True(OnGround(player));
        Assert.NotEmpty(level.getCameraLimits());

        // The farthest open cell (its whole 3x3 open) at least two pieces from the player.
        List<Vector3> open = level.getSpawns(1, 2);
        Assert.NotEmpty(open);
        Vector3 goal = open.OrderByDescending(p => (p - player).sqrMagnitude).First();
        List<Vector3> path = Pathfinder.Instance.findPath(player, goal);
        Assert.NotNull(path);
        Assert.True((path.Last() - goal).magnitude < 3f, "the path ends at the goal's node");
        Assert.All(path, p => Assert.True(OnGround(p), "path point " + p + " lies on open ground"));
        Assert.Null(Pathfinder.Instance.findPath(new Vector3(-50, 0, -50), goal)); // outside the map
    }
}
