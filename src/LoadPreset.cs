/*
 * Logs the preset list held by ResourceManager, with each preset's pad count and availability. It
 * then downloads the samples of the first preset, times that call with a Stopwatch and logs the
 * list again, so availability before and after can be compared.
 */
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.Networking;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.SE;
using System.Diagnostics;
using launchpadunity.Assets.Scripts.ResManager;

/// <summary>
/// Old class. used only for developement purposes
/// 
/// </summary>

public class LoadPreset : MonoBehaviour {


    public SoundEngine soundEngine;

    // Use this for initialization
    void Start () {
        ResourceManager r = new ResourceManager();
        // Refreshes the list first, and every loop below reads PresetsList as it stands after this
        // call.
        r.UpdatePresetsList();
        UnityEngine.Debug.Log("####################");
        var pList = r.PresetsList;
        UnityEngine.Debug.Log("presets count: "+pList.Count);
        foreach (var item in pList)
        {
            UnityEngine.Debug.Log("" + item.PresetName + ": " + item.Pads.Count);
        }
        UnityEngine.Debug.Log("####################");

        foreach (Preset preset in pList)
        {

            UnityEngine.Debug.Log(preset.PresetName + ": " + preset.Pads.Count);
            UnityEngine.Debug.Log("preset available: " + r.IsPresetAvailable(preset));
        }
        UnityEngine.Debug.Log("####################");

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        // The elapsed time covers only the wall-clock span until this call returns.
        r.DownloadSamplesForPreset(pList[0]);

        stopwatch.Stop();
        UnityEngine.Debug.Log("Loading took " + stopwatch.ElapsedMilliseconds + "ms");

        UnityEngine.Debug.Log("####################");

        foreach (Preset preset in pList)
        {

            UnityEngine.Debug.Log(preset.PresetName + ": " + preset.Pads.Count);
            UnityEngine.Debug.Log("preset available: " + r.IsPresetAvailable(preset));
        }
        UnityEngine.Debug.Log("####################");
    }
}
