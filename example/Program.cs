/*
 * Plays a level from a map file and performs each drag given on the command line through
 * LevelScene, printing the board after loading and after each drag. Arguments are parsed first, so
 * a malformed drag or a missing map file ends the run with exit code 2 before the level loads. For
 * each drag, the path the game builds is taken from the path-generated event and printed by the
 * first cells of its tiles.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: plays a level from a map file and drags its tiles as a player's mouse would.
/// Usage: dotnet run --project example -- [MAP.tmx] [X,Y:DIR ...]
/// </summary>
public static class Program
{
    private const string Usage = "usage: dotnet run --project example -- [MAP.tmx] [X,Y:up|down|left|right ...]";

    public static int Main(string[] args)
    {
        string map = Path.Combine(AppContext.BaseDirectory, "level.tmx");
        var drags = args.ToList();
        // Only a first argument without a colon is taken as the map, since every drag has the form
        // X,Y:DIR.
        if (drags.Count > 0 && !drags[0].Contains(':'))
        {
            map = drags[0];
            drags.RemoveAt(0);
        }
        // With no drags given, one default drag of cell 2,3 to the right runs.
        if (drags.Count == 0) drags.Add("2,3:right");

        var parsed = drags.Select(ParseDrag).ToList();
        if (parsed.Any(d => d == null) || !File.Exists(map))
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        Host.Reset();
        LevelScene scene = LevelScene.Load(File.ReadAllText(map));
        Console.WriteLine($"Loaded {Path.GetFileName(map)}:");
        Console.Write(scene.Board());

        foreach (var drag in parsed)
        {
            var (x, y, name, direction) = drag.Value;
            Tile start = scene.TileAt(x, y);
            Console.WriteLine();
            Console.WriteLine($"Drag {x},{y} {name}:");
            // A tile that can move neither right nor forward counts as unmovable and is skipped.
            if (start == null || !start.CanMoveInDirection(Vector3.right) && !start.CanMoveInDirection(Vector3.forward))
            {
                Console.WriteLine("  moves nothing (the cell is empty or holds an immovable tile)");
                continue;
            }

            string path = "";
            ((GameStateManager)InteractionManager.Instance).OnPathHasBeenGenerated += p =>
                path = string.Join(" -> ", p.path.Select(t => $"{t.initialCoordinates.x},{t.initialCoordinates.y}"));
            bool settled = scene.Drag(x, y, direction);
            Console.WriteLine(path == "" ? "  no path was built" : $"  path (tiles by their first cell): {path}");
            if (!settled) Console.WriteLine("  the tiles had not settled when the frame cap was hit");
            Console.Write(scene.Board());
        }
        return 0;
    }

    /// <summary>
    /// Gives null for any malformed text; for example "2,3:Right" gives (2, 3, "right",
    /// Vector2.right).
    /// </summary>
    private static (int x, int y, string name, Vector2 direction)? ParseDrag(string text)
    {
        string[] parts = text.Split(':');
        string[] cell = parts[0].Split(',');
        if (parts.Length != 2 || cell.Length != 2 || !int.TryParse(cell[0], out int x) || !int.TryParse(cell[1], out int y))
            return null;
        Vector2? direction = parts[1].ToLowerInvariant() switch
        {
            "up" => Vector2.up,
            "down" => Vector2.down,
            "left" => Vector2.left,
            "right" => Vector2.right,
            _ => null
        };
        return direction == null ? null : (x, y, parts[1].ToLowerInvariant(), direction.Value);
    }
}
