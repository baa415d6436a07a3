/*
 * Lists every car config with its icon, name, first-achieved time and count, read from
 * CarPresenter. The entries are children of content, cloned from a hidden template as needed and
 * refreshed on each show.
 */
using Velrezo;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Girl
{
    public class BuyRecordUI : BaseUI
    {
        [AutoRef]
        protected Transform content;
        [AutoRef]
        protected Transform template;
        [AutoRef]
        protected Button closeBtn;

        protected CarPresenter carPrestr;

        protected override void AfterInit()
        {
            base.AfterInit();

            Utility.SetActive(template, false);

            closeBtn.onClick.AddListener(Close);

            carPrestr = Game.PresenterManager.Get<CarPresenter>();
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            RefreshUI();
        }

        protected void RefreshUI()
        {
            var confs = carPrestr.CarConfs;
            var achieves = carPrestr.BuyCarInfo.Value.Achievements;
            for (int i = 0; i < confs.Count; i++)
            {
                var conf = confs[i];
                // The children of content serve as the pool: a clone is added only when there are
                // fewer children than configs, so entry i is reused on later shows.
                if (i >= content.childCount)
                {
                    GameObject.Instantiate(template, content);
                }
                var info = achieves.FirstOrDefault(achieve => { return achieve.CarId == conf.Id; });

                var item = content.GetChild(i);

                Addressables.LoadAssetAsync<Sprite>(conf.IconCheck).Completed +=
                    (handle) =>
                    {
                        item.Find<Image>("Icon").sprite = handle.Result;
                    };
                item.Find<Text>("Name").text = conf.Name;
                // An unset FirstTime equals new DateTime(), which is DateTime.MinValue, and shows
                // a not-achieved placeholder; otherwise the first format of the culture's general
                // short date/time pattern 'g' is used.
                item.Find<Text>("FirstTime").text = info.FirstTime != new DateTime() ? info.FirstTime.GetDateTimeFormats('g')[0] : "尚未达成";
                item.Find<Text>("Count").text = info.GetTime.ToString();

                Utility.SetActive(item, true);
            }
        }
    }
}
