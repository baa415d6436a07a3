/*
 * Displays the player character as a BaseUI, layering leg, front hair, tail hair, cloth, shoe and
 * grasses sprites whose asset ids come from the role presenter's RoleInfo. Showing the view loads
 * every configured part, publishes progress through LoadComplete and subscribes to role-equip
 * events so that a single part is reloaded when equipment changes; closing it unsubscribes.
 * Clicking the character shows the closet's equip item and plays a short random emotion: a face
 * sprite, an optional line of dialog and a voice, all reverted after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velrezo;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Girl
{
    public class PlayerRole : BaseUI
    {
        [AutoRef] public Image face;
        [AutoRef] public Image leg;
        [AutoRef] public Image cloth;
        [AutoRef] public Image shoe;
        [AutoRef] public Image hairFront;
        [AutoRef] public Image hairTail;
        [AutoRef] public Image grasses;
        [AutoRef] public Image speak;
        [AutoRef] private Text dialog;
        [AutoRef] private Button player;
        /// <summary>
        /// Counts from 0 to 100 during LoadAssetAsync; a caller waiting for 100 knows every
        /// configured part has been applied.
        /// </summary>
        public int LoadComplete { get; set; }
        private RolePresenter rolePresenter;
        private bool isPlaying;
        private IReadOnlyList<EmotionConfData> faceConfDatas;

        public PlayerRole()
        {
            AssetName = "PlayerPrefab";
        }

        protected override void AfterInit()
        {
            base.AfterInit();

            rolePresenter = Girl.Game.PresenterManager.Get<RolePresenter>();
            // The emotion config rows are cached once. OnClickRole picks from this list by index,
            // so the list needs at least one entry.
            faceConfDatas = Game.ConfigManager.Get<EmotionConf>().List;

            // The click starts a coroutine because the emotion plays out over several frames.
            player.onClick.AddListener(() => StartCoroutine(OnClickRole()));
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            StartCoroutine(LoadAssetAsync());
            Girl.Game.EventManager.Subscribe(GameEventArgs<RoleEquipEventArgs>.EventId, RoleEquipEventCB);
        }


        protected override void BeforeClose()
        {
            base.BeforeClose();
            Girl.Game.EventManager.Unsubscribe(GameEventArgs<RoleEquipEventArgs>.EventId, RoleEquipEventCB);
        }

        /// <summary>
        /// Loads just the changed part from the presenter's current RoleInfo. The part's ConfData
        /// is read directly, so it must be set. The face and dialog are not handled here, and an
        /// unmatched type does nothing.
        /// </summary>
        public IEnumerator SwitchEquipment(EquipType type)
        {
            var roleInfo = rolePresenter.RoleInfo.Value;
            switch (type)
            {
                case EquipType.Cloth:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.ClothEquip.ConfData.AssetId);
                        yield return handle;
                        cloth.sprite = handle.Result;
                        cloth.enabled = true;
                        break;
                    }
                case EquipType.HairFront:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.HairFrontEquip.ConfData.AssetId);
                        yield return handle;
                        hairFront.sprite = handle.Result;
                        hairFront.enabled = true;
                        break;
                    }

                case EquipType.HairTail:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.HairTailEquip.ConfData.AssetId);
                        yield return handle;
                        hairTail.sprite = handle.Result;
                        hairTail.enabled = true;
                        break;
                    }
                case EquipType.Leg:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.LegEquip.ConfData.AssetId);
                        yield return handle;
                        leg.sprite = handle.Result;
                        leg.enabled = true;
                        break;
                    }
                case EquipType.Shoe:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.ShoeEquip.ConfData.AssetId);
                        yield return handle;
                        shoe.sprite = handle.Result;
                        shoe.enabled = true;
                        break;
                    }
                case EquipType.Grasses:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(roleInfo.GrassesEquip.ConfData.AssetId);
                        yield return handle;
                        grasses.sprite = handle.Result;
                        grasses.enabled = true;
                        break;
                    }
            }
        }

        public IEnumerator OnClickRole()
        {
            // Runs on every click, even when an emotion is already playing.
            Girl.Game.UIManager.GetOrCreate<ClosetUI>().SetEquipItemActive(true);

            // The guard blocks overlapping emotions, so a second click within the three seconds
            // cannot capture the temporary face as the one to restore.
            if (isPlaying)
            {
                yield break;
            }

            isPlaying = true;
            // The integer overload excludes the upper bound, so with four entries idx is 0 to 3.
            int idx = Random.Range(0, faceConfDatas.Count);
            // Captured before the swap so the face can be put back once the emotion ends.
            var originalFace = face.sprite;
            var equip = Game.ConfigManager.GetData<EquipConfData>(faceConfDatas[idx].EquipId);
            var handle = Addressables.LoadAssetAsync<Sprite>(equip.AssetId);
            yield return handle;
            face.sprite = handle.Result;
            // Range(0, 10) gives 0 to 9. Values 3 to 9 pass, so dialog appears on about 7 of 10
            // clicks.
            if (Random.Range(0, 10) > 2)
            {
                dialog.text = faceConfDatas[idx].SaySomething.Random();
                Utility.SetActive(speak, true);
            }
            Girl.Game.AudioManager.GetGroup<SEGroup>().Play(faceConfDatas[idx].VoiceId);

            // The emotion lasts three seconds. Then the original face returns, the dialog is
            // cleared and hidden, and the guard is released for the next click.
            yield return new WaitForSeconds(3);
            face.sprite = originalFace;
            isPlaying = false;
            dialog.text = "";
            Utility.SetActive(speak, false);
        }
        private void RoleEquipEventCB(object sender, GameEventArgs e)
        {
            // The cast relies on this handler being subscribed only under the RoleEquipEventArgs
            // event id.
            RoleEquipEventArgs args = (RoleEquipEventArgs)e;
            StartCoroutine(SwitchEquipment(args.EquipType));
        }

        /// <summary>
        /// Starts all configured part loads at once, then awaits them in the order leg, front hair,
        /// tail hair, cloth, shoe, grasses, stepping LoadComplete through 5, 15, 30, 45, 60, 85 and
        /// 100. The face image is not touched here. Unconfigured parts are skipped in the same
        /// frame and keep their current image state.
        /// </summary>
        protected IEnumerator LoadAssetAsync()
        {
            LoadComplete = 0;
            var roleInfo = rolePresenter.RoleInfo.Value;
            AsyncOperationHandle<Sprite>? legHandle = null;
            AsyncOperationHandle<Sprite>? hairFrontHandle = null;
            AsyncOperationHandle<Sprite>? hairTailHandle = null;
            AsyncOperationHandle<Sprite>? clothHandle = null;
            AsyncOperationHandle<Sprite>? shoeHandle = null;
            AsyncOperationHandle<Sprite>? grassHandle = null;


            if (roleInfo.LegEquip.ConfData != null)
            {
                legHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.LegEquip.ConfData.AssetId);
            }
            if (roleInfo.HairFrontEquip.ConfData != null)
            {
                hairFrontHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.HairFrontEquip.ConfData.AssetId);
            }
            if (roleInfo.HairTailEquip.ConfData != null)
            {
                hairTailHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.HairTailEquip.ConfData.AssetId);
            }
            if (roleInfo.ClothEquip.ConfData != null)
            {
                clothHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.ClothEquip.ConfData.AssetId);
            }
            if (roleInfo.ShoeEquip.ConfData != null)
            {
                shoeHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.ShoeEquip.ConfData.AssetId);
            }
            if (roleInfo.GrassesEquip.ConfData != null)
            {
                grassHandle = Addressables.LoadAssetAsync<Sprite>(roleInfo.GrassesEquip.ConfData.AssetId);
            }
            LoadComplete = 5;
            if (legHandle.HasValue)
            {
                yield return legHandle;
                leg.sprite = legHandle.Value.Result;
                leg.enabled = true;
            }

            LoadComplete = 15;

            if (hairFrontHandle.HasValue)
            {
                yield return hairFrontHandle;

                hairFront.sprite = hairFrontHandle.Value.Result;
                hairFront.enabled = true;
            }

            LoadComplete = 30;
            if (hairTailHandle.HasValue)
            {
                yield return hairTailHandle;

                hairTail.sprite = hairTailHandle.Value.Result;
                hairTail.enabled = true;
            }

            LoadComplete = 45;
            if (clothHandle.HasValue)
            {
                yield return clothHandle;
                cloth.sprite = clothHandle.Value.Result;
                cloth.enabled = true;
            }
            LoadComplete = 60;
            if (shoeHandle.HasValue)
            {
                yield return shoeHandle;
                shoe.sprite = shoeHandle.Value.Result;
                shoe.enabled = true;
            }
            LoadComplete = 85;
            if (grassHandle.HasValue)
            {
                yield return grassHandle;
                grasses.sprite = grassHandle.Value.Result;
                grasses.enabled = true;
            }
            LoadComplete = 100;
        }
    }
}
