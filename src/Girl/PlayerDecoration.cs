/*
 * Displays the bedroom furniture (bed, picture, clock and desk) as a BaseUI, taking sprite asset
 * ids from the decorate presenter's current FurnitureInfo. When shown, it loads every configured
 * slot and reports progress through LoadComplete. It also listens for furniture-use events so that
 * it can reload one slot at a time, and closing the view removes that listener. Clicking the
 * bedroom button asks the closet UI to load its furniture assets.
 */
using System.Collections;
using Velrezo;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Girl
{
    public class PlayerDecoration : BaseUI
    {
        [AutoRef] private Image bed;
        [AutoRef] private Image picture;
        [AutoRef] private Image clock;
        [AutoRef] private Image desk;
        [AutoRef] private Button bedroomBtn;
        public int LoadComplete { get; set; }
        private DecoratePresenter decoratePresenter;
        private bool isPlaying;


        public PlayerDecoration()
        {
            AssetName = "Decoration/BedRoom.prefab";
        }

        protected override void AfterInit()
        {
            base.AfterInit();

            // Resolved through Game's static presenter manager, which Game sets in Awake, so the
            // presenter is ready before AfterShow reads FurnitureInfo.
            decoratePresenter = Girl.Game.PresenterManager.Get<DecoratePresenter>();

            bedroomBtn.onClick.AddListener(() => OnClickRole());
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            StartCoroutine(LoadAssetAsync());
            // Paired with the Unsubscribe in BeforeClose, so a closed view stops switching
            // sprites.
            Girl.Game.EventManager.Subscribe(GameEventArgs<UseFurnitureEventArgs>.EventId, UseFurnitureEventCB);
        }


        protected override void BeforeClose()
        {
            base.BeforeClose();
            Girl.Game.EventManager.Unsubscribe(GameEventArgs<UseFurnitureEventArgs>.EventId, UseFurnitureEventCB);
        }

        /// <summary>
        /// All configured loads start together and are then awaited in a fixed order, so
        /// LoadComplete rises through 0, 5, 25, 50, 75 and 100 as each slot is applied. Slots with
        /// no config data are skipped without a yield. For example, with only a desk configured,
        /// the value passes from 5 to 75 in one frame and then waits on the desk. Images of skipped
        /// slots keep their current sprite and enabled state.
        /// </summary>
        protected IEnumerator LoadAssetAsync()
        {
            LoadComplete = 0;
            var furnitureInfo = decoratePresenter.FurnitureInfo.Value;

            AsyncOperationHandle<Sprite>? bedHandle = null;
            AsyncOperationHandle<Sprite>? pictureHandle = null;
            AsyncOperationHandle<Sprite>? clockHandle = null;
            AsyncOperationHandle<Sprite>? deskHandle = null;
            if (furnitureInfo.Bed.ConfData != null)
            {
                bedHandle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Bed.ConfData.AssetId);
            }
            if (furnitureInfo.Picture.ConfData != null)
            {
                pictureHandle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Picture.ConfData.AssetId);
            }
            if (furnitureInfo.Clock.ConfData != null)
            {
                clockHandle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Clock.ConfData.AssetId);
            }
            if (furnitureInfo.Desk.ConfData != null)
            {
                deskHandle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Desk.ConfData.AssetId);
            }
            LoadComplete = 5;
            if (bedHandle.HasValue)
            {
                yield return bedHandle;
                bed.sprite = bedHandle.Value.Result;
                bed.enabled = true;
            }

            LoadComplete = 25;

            if (pictureHandle.HasValue)
            {
                yield return pictureHandle;

                picture.sprite = pictureHandle.Value.Result;
                picture.enabled = true;
            }
            LoadComplete = 50;
            if (clockHandle.HasValue)
            {
                yield return clockHandle;
                clock.sprite = clockHandle.Value.Result;
                clock.enabled = true;
            }
            LoadComplete = 75;

            if (deskHandle.HasValue)
            {
                yield return deskHandle;
                desk.sprite = deskHandle.Value.Result;
                desk.enabled = true;
            }
            LoadComplete = 100;
        }

        /// <summary>
        /// Reloads one slot from the presenter's current FurnitureInfo. It reads that slot's
        /// ConfData without a null check, so the slot must be configured. A type with no matching
        /// case does nothing.
        /// </summary>
        public IEnumerator SwitchEquipment(DecorationType type)
        {
            var furnitureInfo = decoratePresenter.FurnitureInfo.Value;
            switch (type)
            {
                case DecorationType.Bed:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Bed.ConfData.AssetId);
                        yield return handle;
                        bed.sprite = handle.Result;
                        bed.enabled = true;
                        break;
                    }
                case DecorationType.Picture:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Picture.ConfData.AssetId);
                        yield return handle;
                        picture.sprite = handle.Result;
                        picture.enabled = true;
                        break;
                    }
                case DecorationType.Clock:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Clock.ConfData.AssetId);
                        yield return handle;
                        clock.sprite = handle.Result;
                        clock.enabled = true;
                        break;
                    }
                case DecorationType.Desk:
                    {
                        var handle = Addressables.LoadAssetAsync<Sprite>(furnitureInfo.Desk.ConfData.AssetId);
                        yield return handle;
                        desk.sprite = handle.Result;
                        desk.enabled = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Delegates to the closet UI, creating it if needed.
        /// </summary>
        public void OnClickRole()
        {
            Girl.Game.UIManager.GetOrCreate<ClosetUI>().LoadFurnitureAsset();

        }


        private void UseFurnitureEventCB(object sender, GameEventArgs e)
        {
            // The cast relies on this handler being subscribed only under the
            // UseFurnitureEventArgs event id. Each event starts its own load coroutine on this
            // view.
            UseFurnitureEventArgs args = (UseFurnitureEventArgs)e;
            StartCoroutine(SwitchEquipment(args.DecorationType));
        }

    }
}
