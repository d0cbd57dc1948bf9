using System.Collections;
using SodaCraft.Localizations;
using UnityEngine;
using Zafkiel.Features;
using Zafkiel.Utils;

namespace Zafkiel
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private QuestTracker _questTracker;
        private CoreSetting _coreSetting;

        protected override void OnAfterSetup()
        {
            StartCoroutine(SetupWhenLocalizationReady());
        }

        private IEnumerator SetupWhenLocalizationReady()
        {
            // I18nManager starts in the game's language only if the game's localisation is up when
            // it is first created, and QuestTracker creates it as soon as it is added.
            yield return new WaitUntil(() => LocalizationManager.Initialized);
            _ = I18nManager.Instance;
            _questTracker = gameObject.AddComponent<QuestTracker>();
            _coreSetting = gameObject.AddComponent<CoreSetting>();
        }

        protected override void OnBeforeDeactivate()
        {
            if (_questTracker != null) Destroy(_questTracker);
            if (_coreSetting != null) Destroy(_coreSetting);
        }
    }
}
