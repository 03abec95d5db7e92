/*
 * Loads a list of points with coordinates from IAisService when the map page appears and centres
 * the page's map on them. The element named "map" is hidden while the list loads and made visible
 * again on each exit path, whether the request fails, returns nothing or succeeds. The region's
 * centre is the midpoint of the points' latitude and longitude ranges, and its radius is the
 * distance between the corners of that range.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorbeRo.Models;
using TaltaRex;
using LorbeRo.Pages;
using LorbeRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Color = Xamarin.Forms.Color;
using Map = Xamarin.Forms.Maps.Map;

namespace LorbeRo.PageModels
{
    public class MapTestPageModel : BasePageModel
    {
        #region Fields

        public IAisService _aisService;
        public ICacheService _cache;
        public IDialogService _dialog;
        private ObservableCollection<LpuInfo> _lpus;
        private ObservableCollection<PvpInfo> _pvps;

        #endregion

        #region Propeties

        public ObservableCollection<LpuInfo> Lpus
        {
            get => _lpus;
            set
            {
                if (Equals(Lpus, value)) return;
                _lpus = value;
                RaisePropertyChanged(nameof(Lpus));
            }
        }

        public ObservableCollection<PvpInfo> Pvps
        {
            get => _pvps;
            set
            {
                if (Equals(Pvps, value)) return;
                _pvps = value;
                RaisePropertyChanged(nameof(Pvps));
            }
        }

        #endregion

        #region Constructor

        public MapTestPageModel(IAisService aisService, ICacheService cache, IDialogService dialog)
        {
            _aisService = aisService;
            _cache = cache;
            _dialog = dialog;
        }

        #endregion

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        protected override async void ViewIsAppearing(object sender, System.EventArgs e)
        {
            var map = this.CurrentPage.FindByName<Map>("map");
            map.IsVisible = false;

            App.Dbg("MapTestPage ViewIsAppearing...");
            base.ViewIsAppearing(sender, e);

            App.Dbg("Refresh Lpu List begin");

            List<PvpInfo> res = null;
            await _dialog.ShowLoading("Поиск...");

            try
            {
                res = await _aisService.GetPvpList();
            }
            catch (System.Exception exception)
            {
                await _dialog.ShowError("Ошибка получения списка лпу: " + exception.Message);
                map.IsVisible = true;
                return;
            }

            await _dialog.HideLoading();

            App.Dbg("Refresh Lpu List END");

            // The result replaces the whole collection rather than updating the old one, so
            // bindings see a single Pvps change.
            Pvps = new ObservableCollection<PvpInfo>(res.ToArray());

            // With no points there is no range to centre on, so the map is shown at its current
            // region.
            if (Pvps.Count == 0)
            {
                map.IsVisible = true;
                return;
            }

            // For points at (55, 37) and (56, 38) the centre is (55.5, 37.5) and the radius is the
            // corner-to-corner distance, roughly 128 km, so the region reaches well beyond the
            // points on every side; a single point gives a radius of 0 km.
            var latmin = Pvps.Min(info => info.LAT);
            var latmax = Pvps.Max(info => info.LAT);
            var lngmin = Pvps.Min(info => info.LNG);
            var lngmax = Pvps.Max(info => info.LNG);

            var midlat = (latmin + latmax) / 2;
            var midlng = (lngmin + lngmax) / 2;
            var pointsdistance = Location.CalculateDistance(latmin, lngmin, latmax, lngmax, DistanceUnits.Kilometers);

            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(midlat, midlng), Distance.FromKilometers(pointsdistance)));

            map.IsVisible = true;
            return;


        }
    }
}
