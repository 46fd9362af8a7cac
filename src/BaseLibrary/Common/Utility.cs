/*
 * Provides general helpers for the WPF layer: a dictionary that keeps a list of values per key, an
 * observable collection that raises its change events on the dispatcher thread that created it, a
 * value converter that turns a string into a number within a range, expression helpers that read
 * property names, clamp extensions, and conversion between WPF colors and HSV.
 * ColorExtension.ToHSV and HSVColor.ToRGB work as a pair on the same scales: hue in degrees
 * 0..360, and saturation, value and the color channels all in 0..1. The types share no state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BaseLibrary.Common
{
    /// <summary>
    /// 複数のキーに複数の値を関連づけるクラス
    /// </summary>
    /// <typeparam name="TKey">キーの型</typeparam>
    /// <typeparam name="TValue">キーに対応する値の型</typeparam>
    /// <remarks>
    /// <para>キーに複数の値を関連づけるには2つ作り辞書を使用すればできるがデータ構造が冗長になるのでこのクラスを使用する</para>
    /// </remarks>
    public class MultiDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        #region Method

        /// <summary>
        /// 指定したキーと値を関連づける
        /// </summary>
        /// <param name="key">値を関連づけるキー</param>
        /// <param name="value">キーに関連する値</param>
        public void Add(TKey key, TValue value)
        {
            // The list for a key is created on the first value for that key and reused afterwards,
            // so values pile up in insertion order and equal values are kept twice.
            List<TValue> list;
            if (!TryGetValue(key, out list))
            {
                list = new List<TValue>();
                // This binds to the base Dictionary.Add, because a List<TValue> cannot convert to
                // TValue and so the overload declared above does not apply.
                Add(key, list);
            }

            list.Add(value);
        }

        #endregion
    }

    /// <summary>
    /// Only the change notification is moved to another thread; the base class has already changed
    /// the items on the calling thread before OnCollectionChanged runs.
    /// </summary>
    public class DispatchObservableCollection<T> : ObservableCollection<T>
    {
        #region コンストラクタ

        public DispatchObservableCollection() : base()
        {
            InitializeEventDispatcher();
        }

        public DispatchObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            InitializeEventDispatcher();
        }

        public DispatchObservableCollection(List<T> list) : base(list)
        {
            InitializeEventDispatcher();
        }

        #endregion

        #region フィールド

        /// <summary>
        /// ディスパッチャ
        /// </summary>
        protected System.Windows.Threading.Dispatcher _dispatcher;

        #endregion

        #region メソッド

        /// <summary>
        /// イベントディスパッチャ
        /// </summary>
        private void InitializeEventDispatcher()
        {
            // CurrentDispatcher creates a dispatcher for the current thread if it has none, so an
            // instance built on a worker thread binds to that worker and not to the UI thread.
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// 変更通知
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //アクセス権チェック
            if (this.IsValidAccess())
            {
                //通知
                base.OnCollectionChanged(e);
            }
            else
            {
                //デリゲートを作成
                Action<System.Collections.Specialized.NotifyCollectionChangedEventArgs> action = this.OnCollectionChanged;

                //デリゲートを使用して呼び出しを行う。
                this._dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, action, e);
            }
        }

        /// <summary>
        /// アクセス権のチェック
        /// </summary>
        /// <returns></returns>
        private bool IsValidAccess()
        {
            // A null dispatcher counts as valid, so a subclass that clears the protected field
            // makes every notification go out directly on the calling thread.
            return (this._dispatcher == null || this._dispatcher.Thread == System.Threading.Thread.CurrentThread);
        }

        #endregion
    }

    /// <summary>
    /// 文字列のハッシュ値から指定範囲（min/max）の値を返すコンバータ
    /// </summary>
    public class RandomValueConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Returns a boxed int 0 for a non-string value, a missing parameter or a parameter without
        /// exactly one '/', and a double otherwise; the parameter has the form "min/max", for
        /// example "10/20".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s =  value as string;
            if (s == null) return 0;

            string p = parameter as string;
            if (p == null) return 0;

            string[] aa = p.Split('/');
            if (aa.Length != 2) return 0;

            double min;
            // TryParse sets the out value to 0 when it fails, so an unreadable bound becomes 0 and
            // does not raise an error.
            double.TryParse(aa[0], out min);
            double max;
            double.TryParse(aa[1], out max);

            // The sign bit is masked off so the ratio lies in 0..1. String hashes may differ
            // between processes or runtimes, so the value is only stable within one run.
            var hash_value = (double)(s.GetHashCode() & int.MaxValue) / int.MaxValue;

            // Linear interpolation: with parameter "10/20" and a hash ratio of 0.25 the result is
            // 10 + 10 * 0.25 = 12.5; if min is larger than max the range is walked downward.
            return min + (max - min) * hash_value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported, so bindings that use this converter must
            // not write back.
            throw new System.NotSupportedException();
        }
    }

    internal static class SymbolExtentions
    {
        /// <summary>
        /// プロパティ名の取得
        /// </summary>
        /// <typeparam name="TProp"></typeparam>
        /// <param name="this"></param>
        /// <param name="in_expression"></param>
        /// <returns></returns>
        public static string GetPropSym<TObj, TProp>(this TObj @this, System.Linq.Expressions.Expression<Func<TObj, TProp>> in_expression)
        {
            //プロパティ名を取得
            var expression = (System.Linq.Expressions.MemberExpression)in_expression.Body;
            // The lambda body must be a plain member access such as x => x.Name, which yields
            // "Name"; a method call or any other body makes the cast above throw
            // InvalidCastException.
            return expression.Member.Name;
        }

        /// <summary>
        /// 指定したプロパティが変更されたかの判定
        /// </summary>
        /// <typeparam name="TProp"></typeparam>
        /// <param name="this"></param>
        /// <param name="in_expression"></param>
        /// <param name="in_propertyName"></param>
        /// <returns></returns>
        public static bool IsPropertyChanged<TObj, TProp>(this TObj @this, System.Linq.Expressions.Expression<Func<TObj, TProp>> in_expression, string in_propertyName)
        {
            if (string.Empty == in_propertyName)
            {
                // An empty name means the PropertyChanged convention that all properties changed,
                // so every property counts as changed; a null name does not match this test and is
                // compared to the member name below instead, so it returns false.
                return true;
            }

            //プロパティ名を取得
            var expression = (System.Linq.Expressions.MemberExpression)in_expression.Body;
            return in_propertyName == expression.Member.Name;
        }
    }

    public static class MathExtension
    {
        /// <summary>
        /// doubleの拡張機能
        /// </summary>
        /// <param name="d"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static double Clamp(this double d, double min, double max)
        {
            // Max is applied first and Min second, so when min is larger than max the result is
            // always max: Clamp(5, 10, 0) gives Max(5, 10) = 10, then Min(10, 0) = 0. A NaN input
            // stays NaN.
            return Math.Min(Math.Max(d, min), max);
        }

        /// <summary>
        /// intの拡張機能
        /// </summary>
        /// <param name="d"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int Clamp(this int d, int min, int max)
        {
            return Math.Min(Math.Max(d, min), max);
        }
    }

    public static class ColorExtension
    {
        /// <summary>
        /// RGBをHSVに変換する
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static HSVColor ToHSV(this System.Windows.Media.Color c)
        {
            // The channels are scaled from 0..255 to 0..1, so saturation and value also come out
            // in 0..1.
            float r = c.R / 255.0f;
            float g = c.G / 255.0f;
            float b = c.B / 255.0f;

            var rgb = new float[] { r, g, b };
            float max = rgb.Max();
            float min = rgb.Min();

            float h = 0;
            if (max == min)
            {
                h = 0;
            }
            else if (max == r)
            {
                // When two channels tie for the maximum the earlier branch wins, red before green
                // before blue.
                h = (60.0f * (g - b) / (max - min)) + 0;
            }
            else if (max == g)
            {
                h = (60.0f * (b - r) / (max - min)) + 120;
            }
            else
            {
                h = (60.0f * (r - g) / (max - min)) + 240;
            }
            if (h < 0)
            {
                // Only the red sector can go negative: for R=255, G=0, B=128 the blue share is
                // about 0.502, so h = 60 * -0.502 ≈ -30.1, and adding 360 gives about 329.9.
                h += 360;
            }

            float s = 0;
            if (max == 0)
            {
                // For black max is 0, so this guard avoids dividing by zero; grey colors reach the
                // else branch and get (max - min) / max = 0.
                s = 0;
            }
            else
            {
                s = (max - min) / max;
            }

            var v = max;
            return new HSVColor()
            {
                Hue = h,
                Saturation = s,
                Value = v,
            };
        }
    }

    /// <summary>
    /// The default instance has hue, saturation and value all 0, which ToRGB turns into black.
    /// </summary>
    public struct HSVColor
    {
        #region Prop
        /// <summary>
        /// 色相（0...360）
        /// --------------- 
        /// ・0  .. 60  :Red
        /// ・60 .. 120 :Yellow
        /// ・120.. 180 :Green
        /// ・180.. 240 :Cyan
        /// ・240.. 300 :Blue
        /// ・300.. 360 :Magenta
        /// </summary>
        public float Hue
        {
            set;
            get;
        }

        /// <summary>
        /// 彩度（0..1）
        /// </summary>
        public float Saturation
        {
            set;
            get;
        }

        /// <summary>
        /// 値
        /// </summary>
        public float Value { set; get; }

        #endregion

        #region Method

        /// <summary>
        /// 指定したHSV値からHSVColorを作成する
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">値</param>
        /// <returns></returns>
        public static HSVColor FromHSV(float h, float s, float v)
        {
            return new HSVColor()
            {
                Hue = h,
                Saturation = s,
                Value = v
            };
        }

        public override string ToString()
        {
            // The numbers are formatted with the current culture, so the decimal separator depends
            // on the thread's locale.
            return string.Format("H:{0} S:{1} V:{2}", Hue, Saturation, Value);
        }

        /// <summary>
        /// RGBに変換する
        /// </summary>
        /// <returns></returns>
        public System.Windows.Media.Color ToRGB()
        {
            // Hues of 360 or more wrap round: 420 gives sector 7 % 6 = 1. A hue from -60 to 0
            // truncates to sector 0 with a negative f, whose channel values are then clamped in
            // FromRGB. Below -60 the C# remainder is negative, for example -90 gives -1, and the
            // switch throws.
            int Hi = (int)(Hue / 60d) % 6;
            // Fractional position inside the sector, taken before the modulo so that hue 360
            // gives f = 0 in sector 0; for example hue 90 gives sector 1 and f = 0.5.
            float f = Hue / 60 - (int)(Hue / 60d);
            float p = Value * (1 - Saturation);
            float q = Value * (1 - f * Saturation);
            float t = Value * (1 - (1 - f) * Saturation);

            switch (Hi)
            {
                case 0: return FromRGB(Value, t, p);
                // Worked case: hue 90 with S=1 and V=1 gives p = 0 and q = 0.5, so the color is
                // (0.5, 1, 0), which FromRGB turns into (127, 255, 0).
                case 1: return FromRGB(q, Value, p);
                case 2: return FromRGB(p, Value, t);
                case 3: return FromRGB(p, q, Value);
                case 4: return FromRGB(t, p, Value);
                case 5: return FromRGB(Value, p, q);
                default: throw new InvalidOperationException();
            }
        }

        //--------------------------------------------
        /// <summary>
        /// 指定したRGB値からColorを作成する
        /// </summary>
        /// <param name="fr">R値（0..1）</param>
        /// <param name="fg">G値（0..1）</param>
        /// <param name="fb">B値（0..1）</param>
        /// <returns></returns>
        //--------------------------------------------
        private System.Windows.Media.Color FromRGB(float fr, float fg, float fb)
        {
            fr *= 255;
            fg *= 255;
            fb *= 255;
            // Each channel is clamped to 0..255 before the byte cast; the cast truncates rather
            // than rounds, so 127.5 becomes 127.
            byte r = (byte)((fr < 0.0f) ? 0.0f : ((fr > 255.0f) ? 255.0f : fr));
            byte g = (byte)((fg < 0.0f) ? 0.0f : ((fg > 255.0f) ? 255.0f : fg));
            byte b = (byte)((fb < 0.0f) ? 0.0f : ((fb > 255.0f) ? 255.0f : fb));

            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        #endregion
    }

    class Misc
    {
        public static Visibility IsDebug
        {
            get
            {
                // Returns Collapsed every time, so any element bound to this property stays
                // hidden.
                return Visibility.Collapsed;
            }
        }
    }
}
