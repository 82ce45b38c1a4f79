// Stand-in for the OpenSimulator host program: loads both modules, the regions of regions.ini and
// their parcels, then hands each console line to the command that the modules registered.
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using log4net.Config;
using Nini.Config;
using OpenMetaverse;
using OpenSim.Region.Framework.Scenes;
using LANRARIO.ModularEngine;
using LANRARIO.SearchModule;

public static class Program
{
    public static void Main(string[] args)
    {
        BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

        string settingsPath = args.Length > 0 ? args[0] : "LANRARIO.ModularEngine/LANRARIOModularEngine.ini";
        string regionsPath = args.Length > 1 ? args[1] : "stubs/Host/regions.ini";

        new LANRARIOSearchModule();
        ModularEngineModule engine = new ModularEngineModule();
        engine.Initialise(new IniConfigSource(settingsPath));
        engine.PostInitialise();

        List<Scene> scenes = new List<Scene>();
        foreach (IConfig region in new IniConfigSource(regionsPath).Configs)
        {
            Scene scene = new Scene(region.Name);
            foreach (string parcel in region.GetKeys())
            {
                string[] value = region.Get(parcel).Split(',', 2);
                scene.AddParcel(Parse(parcel), Parse(value[0]), value[1].Trim());
            }
            scenes.Add(scene);
            engine.AddRegion(scene);
            engine.RegionLoaded(scene);
        }

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] cmd = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Action<string[]> command;
            if (cmd.Length > 0 && scenes.Count > 0 && scenes[0].Commands.TryGetValue(cmd[0], out command))
                command(cmd);
            else if (cmd.Length > 0)
                Console.WriteLine("Comando desconhecido: " + cmd[0]);
        }

        foreach (Scene scene in scenes)
            engine.RemoveRegion(scene);
        engine.Close();
    }

    private static UUID Parse(string value)
    {
        UUID id;
        UUID.TryParse(value.Trim(), out id);
        return id;
    }
}
