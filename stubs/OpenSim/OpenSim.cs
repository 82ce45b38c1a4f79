// Stand-in for the OpenSimulator host: the region, scene, land and module types that the modules
// call, with the land kept in memory and console commands kept per scene for the host to run.
using System;
using System.Collections.Generic;
using Nini.Config;
using OpenMetaverse;
using OpenSim.Framework;
using OpenSim.Region.Framework.Interfaces;

namespace OpenSim.Framework
{
    public delegate void CommandDelegate(string module, string[] cmd);

    public class RegionInfo
    {
        public string RegionName { get; set; }
    }

    public class LandData
    {
        public UUID GlobalID { get; set; }
        public int LocalID { get; set; }
        public UUID OwnerID { get; set; }
        public string Name { get; set; }
    }
}

namespace OpenSim.Region.Framework.Interfaces
{
    public interface IRegionModuleBase
    {
        string Name { get; }
        Type ReplaceableInterface { get; }
        void Initialise(IConfigSource source);
        void Close();
        void AddRegion(Scenes.Scene scene);
        void RemoveRegion(Scenes.Scene scene);
        void RegionLoaded(Scenes.Scene scene);
    }

    public interface ISharedRegionModule : IRegionModuleBase
    {
        void PostInitialise();
    }

    public interface ILandObject
    {
        LandData LandData { get; }
    }

    public interface ILandChannel
    {
        List<ILandObject> AllParcels();
        void UpdateLandObject(int localID, LandData data);
    }
}

namespace OpenSim.Region.Framework.Scenes
{
    public class Scene
    {
        public RegionInfo RegionInfo { get; } = new RegionInfo();
        private readonly LandChannel m_land = new LandChannel();

        public ILandChannel LandChannel
        {
            get { return m_land; }
        }

        /// <summary>Console commands registered on this scene, each bound to its module's name.</summary>
        public Dictionary<string, Action<string[]>> Commands { get; } = new Dictionary<string, Action<string[]>>();

        public Scene(string regionName)
        {
            RegionInfo.RegionName = regionName;
        }

        public void AddCommand(IRegionModuleBase module, string command, string shorthelp, string longhelp, CommandDelegate fn)
        {
            // The short and long help texts are ignored, and the command goes into this scene's
            // own table. OpenSimulator's Scene.AddCommand instead registers it, with its help, on
            // the shared region console.
            Commands[command] = cmd => fn(module.Name, cmd);
        }

        /// <summary>Adds a parcel to the region's land, numbering it locally from 1.</summary>
        public void AddParcel(UUID parcelID, UUID ownerID, string name)
        {
            LandData data = new LandData { GlobalID = parcelID, LocalID = m_land.Parcels.Count + 1, OwnerID = ownerID, Name = name };
            m_land.Parcels.Add(new LandObject { LandData = data });
        }
    }

    internal class LandObject : ILandObject
    {
        public LandData LandData { get; set; }
    }

    internal class LandChannel : ILandChannel
    {
        public readonly List<ILandObject> Parcels = new List<ILandObject>();

        public List<ILandObject> AllParcels()
        {
            return new List<ILandObject>(Parcels);
        }

        /// <summary>
        /// Only replaces the stored LandData. OpenSimulator's land module also raises the scene's
        /// land-object-updated event, which this stub never does.
        /// </summary>
        public void UpdateLandObject(int localID, LandData data)
        {
            foreach (LandObject parcel in Parcels)
            {
                if (parcel.LandData.LocalID == localID)
                    parcel.LandData = data;
            }
        }
    }
}
