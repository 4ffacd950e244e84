// The start: loads the scene, then one typed command a line until the input ends, the screen after each.
using System;

Player.Start();
Console.WriteLine(Player.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!Player.Run(line)) Console.WriteLine(Player.Usage);
    Console.WriteLine(Player.Screen());
}
