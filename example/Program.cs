// The host's part: builds the scene, then for each input line from stdin holds the input for its span and prints what the screen shows.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        TextAsset level = args.Length > 0 ? new TextAsset(File.ReadAllText(args[0])) : null;
        Scene.Build(level);
        Console.WriteLine(Scene.Snapshot());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Split('#')[0].Trim(); //a '#' starts a comment, as in level files
            if (line.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            Scene.Play(line);
            Console.WriteLine(Scene.Snapshot());
        }
    }
}
