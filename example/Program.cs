// Starts the game as Unity would, then reads one command a line until the end of input or Quit.
using System;
using System.IO;
using UnityEngine;

Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "memory");
Host.Build();
Engine.Load();
string line;
while (!Engine.quitting && (line = Console.ReadLine()) != null)
	Host.Do(line);
Engine.End();
