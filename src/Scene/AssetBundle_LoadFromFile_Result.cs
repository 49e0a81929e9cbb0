/*
 * Pairs a loaded asset bundle with a flag telling whether loading succeeded.
 */
using UnityEngine;

namespace TelteLor.Scene
{
    public class AssetBundle_LoadFromFile_Result
    {
        public AssetBundle asset_bundle = null;
        public bool result = false;
    }
}
