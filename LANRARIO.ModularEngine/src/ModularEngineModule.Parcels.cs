using System.Collections.Generic;
using OpenMetaverse;
using OpenSim.Framework;
using OpenSim.Region.Framework.Interfaces;
using OpenSim.Region.Framework.Scenes;

namespace LANRARIO.ModularEngine
{
    public partial class ModularEngineModule
    {
        #region Estado das parcels

        /// <summary>
        /// Looks for the parcel in the preferred region first, then in every other loaded region.
        /// The lot's name comes from rental_name_cache, else from the region's own database (named
        /// by the normalized region name); where neither has it, the name stays. Errors of the
        /// region database reach the caller.
        /// </summary>
        private bool TryApplyParcelState(UUID parcelID, UUID ownerID, string preferredRegion, out string summary)
        {
            List<Scene> scenes = GetScenesSnapshot();
            Scene preferred = FindSceneByName(preferredRegion);
            if (preferred != null)
            {
                scenes.Remove(preferred);
                scenes.Insert(0, preferred);
            }

            foreach (Scene scene in scenes)
            {
                foreach (ILandObject parcel in scene.LandChannel.AllParcels())
                {
                    LandData land = parcel.LandData;
                    if (land.GlobalID != parcelID)
                        continue;

                    string regionName = scene.RegionInfo.RegionName;
                    string lotName = FetchOriginalLotName(regionName, parcelID);
                    if (lotName == null)
                        lotName = FetchParcelNameFromRegionDb(NormalizeRegionName(regionName), parcelID);

                    UUID oldOwner = land.OwnerID;
                    land.OwnerID = ownerID;
                    if (lotName != null)
                        land.Name = lotName;

                    scene.LandChannel.UpdateLandObject(land.LocalID, land);

                    summary = "Regiao=" + regionName +
                              " | Parcel=" + parcelID +
                              " | Owner: " + oldOwner + " -> " + ownerID +
                              " | Nome=" + land.Name;
                    return true;
                }
            }

            summary = "Parcel nao encontrada: " + parcelID + " | regiao pedida=" + preferredRegion;
            return false;
        }

        #endregion
    }
}
