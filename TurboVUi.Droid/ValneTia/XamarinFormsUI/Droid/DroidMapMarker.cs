/*
 * Wraps a Google Maps marker for one route and pushes position, status, title and visibility
 * changes to the native marker on the main thread. Both filled constructors add the marker to the
 * map at once. drawMarker paints the icon: available routes are green with a red outline,
 * unavailable ones gray with black. A Self route gets a blue circle labelled Me, a Radio route an
 * oval, and any other type a rounded rectangle, each with a small pointer below. Each marker
 * caches one bitmap for Unavailable and one for every other status.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.App;
using Android.Graphics;
using ValneTia.XamarinFormsUI.Droid2019;
using Java.Lang;
using Xamarin.Forms;
using DrabeLio.Core;
using Color = Android.Graphics.Color;

namespace ValneTia.XamarinFormsUI.Droid
{
    public class DroidMapMarker : IMapMarker
    {
        /// <summary>
        /// Null only when the parameterless constructor is used.
        /// </summary>
        public Marker DroidMarker;
        LatLong _latlong;
        RouteStatus _status;
        GoogleMap _map;
        bool _visible;
        string _name;
        /// <summary>
        /// Cached per instance and keyed only by unavailable or not; a later call with a different
        /// name or type reuses the first bitmap drawn.
        /// </summary>
        Bitmap _availableBitMap; 
        Bitmap _unavailableBitMap;

        public DroidMapMarker() { }

        /// <summary>
        /// The given options are used as they are, including any icon. The title becomes the name,
        /// or empty when there is none.
        /// </summary>
        public DroidMapMarker(MarkerOptions opts, RouteStatus status, GoogleMap map)
        {
            _map = map;
            _latlong = new LatLong(opts.Position.Latitude, opts.Position.Longitude);
            _name = opts.Title ?? "";
            _status = status;

            DroidMarker = _map.AddMarker(opts);
        }

        public DroidMapMarker(string name, string info, double latitude, double longitude, RouteStatus status, RouteType type, GoogleMap map)
        {
            _map = map;
            _latlong = new LatLong(latitude, longitude);
            _name = name;
            _status = status;

            MarkerOptions opts = new MarkerOptions().SetPosition(new LatLng(latitude, longitude));
            // The title is set only when info is not null.
            if (info != null)
                opts.SetTitle(info);
            opts.SetIcon(generateBitmapDescriptor(_name, status, type));

            DroidMarker = _map.AddMarker(opts);
        }

        BitmapDescriptor generateBitmapDescriptor(string name, RouteStatus status, RouteType type)
        {
            BitmapDescriptor ret = null;

            if (status == RouteStatus.Unavailable)
            {
                if (_unavailableBitMap == null)
                    _unavailableBitMap = drawMarker(name, status, type);

                ret = BitmapDescriptorFactory.FromBitmap(_unavailableBitMap);
            }
            else
            { 
                if (_availableBitMap == null)
                    _availableBitMap = drawMarker(name, status, type);

                ret = BitmapDescriptorFactory.FromBitmap(_availableBitMap);
            }

            return ret;
        }
        public LatLong LatLong
        {
            get
            {
                return _latlong;
            }
        }

        public RouteStatus Status
        {
            get
            {
                return _status;
            }
        }

        /// <summary>
        /// The stored value starts false and changes at once; the native marker is updated later on
        /// the main thread.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }

            set
            {
                _visible = value;
                if (DroidMarker != null)
                    Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            DroidMarker.Visible = _visible;
                        }
                    );

            }
        }
        public void Remove()
        {
            if (DroidMarker != null)
                DroidMarker.Remove();
        }

        /// <summary>
        /// Does nothing when the coordinates are unchanged, so the title is not refreshed on a
        /// position-only update either.
        /// </summary>
        public void ChangePosition(LatLong latlong, string title)
        {
            if (latlong.Latitude != _latlong.Latitude
                || latlong.Longitude != _latlong.Longitude)
            {
                _latlong.Latitude = latlong.Latitude;
                _latlong.Longitude = latlong.Longitude;

                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        DroidMarker.Position = new LatLng(latlong.Latitude, latlong.Longitude);
                        DroidMarker.Title = title;
                    }
                );
            }
        }

        /// <summary>
        /// Acts only when the status changes. Leaving Unavailable makes the marker visible again,
        /// and the icon is swapped for the bitmap cached for the new state.
        /// </summary>
        public void ChangeStatus(RouteStatus status, RouteType type, string title)
        {
            if (status != _status)
            {
                _status = status;

                if (status != RouteStatus.Unavailable && !Visible)
                    Visible = true;

                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        DroidMarker.SetIcon(generateBitmapDescriptor(_name, status, type));
                        DroidMarker.Title = title;
                    }
                );
            }
        }


        /// <summary>
        /// Example with text 100 px wide: the bitmap is 135×55. The outline spans 0..131
        /// horizontally and the shape 2..129. The pointer is centered at 67.5, runs from 61.5 to
        /// 73.5, and hangs 11 px below the shape. The text starts at x 15 on baseline 34.
        /// </summary>
        Bitmap drawMarker(string text, RouteStatus markerStatus, RouteType markerType)
        {
            Color fillColor;
            Color textColor;
            Color outlineColor;

            if (markerStatus == RouteStatus.Unavailable)
            {
                fillColor = Color.Gray;
                textColor = Color.Black;
                outlineColor = Color.Black;
            }
            else
            {
                fillColor = Color.ForestGreen;
                textColor = Color.White;
                outlineColor = Color.Red;
            }

            int iHeight = 55;

            // A Self marker ignores the route name, is 65 px tall and gets no outline or pointer.
            if (markerType == RouteType.Self)
            {
                text = " Me ";
                iHeight = 65;
            }

            Paint paint = new Paint();

            // The text size must be set before measuring, because the bitmap width is derived from
            // the measured text width.
            paint.TextSize = 35;
            Paint.FontMetrics fm = paint.GetFontMetrics();
            float width = paint.MeasureText(text);

            int iWidth = (int)width + 35;
            Bitmap tmpBitmap = Bitmap.CreateBitmap(iWidth, iHeight, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(tmpBitmap);
            // The outline rectangle is 2 px larger on every side than the filled shape, leaving a
            // border in the outline colour.
            RectF rectOutline = new RectF(0, 0, 31.0f + width, 35.0f + fm.Bottom);
            RectF rectShape = new RectF(2, 2, 29.0f + width, 33.0f + fm.Bottom);

            if (markerType == RouteType.Self)
            {
                paint.Color = Color.Blue;
                // Circle of radius 30 centered in the bitmap; the label baseline is 42.
                canvas.DrawCircle(iWidth/2, iHeight/2, 30, paint);

                paint.Color = textColor;
                canvas.DrawText(text, 15, 42, paint);
                return tmpBitmap;
            }

            if (markerType == RouteType.Radio)
            {
                paint.Color = outlineColor;
                canvas.DrawOval(rectOutline, paint);

                paint.Color = fillColor;
                canvas.DrawOval(rectShape, paint);
            }
            else
            {
                paint.Color = outlineColor;
                canvas.DrawRoundRect(rectOutline, 10.0f, 10.0f, paint);

                paint.Color = fillColor;
                canvas.DrawRoundRect(rectShape, 10.0f, 10.0f, paint);
            }

            Path path = new Path();
            float markCenter = (35.0f+width)/2;
            float markPointStart = 35.0f + fm.Bottom;

            path.MoveTo(markCenter - 6, markPointStart);
            path.LineTo(markCenter, markPointStart + 11);
            path.LineTo(markCenter + 6, markPointStart);
            path.Close();

            // The pointer is filled with the paint's current fill colour, so it merges with the
            // shape above it.
            canvas.DrawPath(path, paint);

            paint.Color = textColor;
            canvas.DrawText(text, 15, 34, paint);

            return tmpBitmap;
        }

    }
}
