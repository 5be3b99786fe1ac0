/*
 * Reads and writes values in the WPF application resources, mainly to scale the font sizes named
 * in FONT_KEYS. Values are read either from the live Application.Current.Resources or from a
 * separate dictionary of defaults, built by reloading each merged dictionary from its Source. All
 * Add, Multiply and Reset methods start from the default value rather than the current one, so
 * repeated calls replace the earlier result instead of compounding it. The defaults dictionary
 * stays empty until SetFontScale or ResetFontScale loads it. Before that, default reads return
 * null or 0, so Add and Multiply calls work from zero.
 */
using System;
using System.Linq;
using System.Windows;

namespace PowdImpedMeasApp
{
    public static class CResourceDictionaryHelper
    {
        /// <summary>
        /// Captured when the type is first used, so Application.Current must already exist at that
        /// point.
        /// </summary>
        private static ResourceDictionary m_applicationResources = Application.Current.Resources;
        /// <summary>
        /// Holds freshly loaded copies of the merged dictionaries. Default lookups go here, so
        /// values changed at run time in the live resources do not leak into them.
        /// </summary>
        private static ResourceDictionary m_applicationResourcesDefault = new ResourceDictionary();
        // 対象フォント一覧（順番依存あり：public static void SetFontScale(double scale)）
        public static readonly string[] FONT_KEYS = new string[] {
            "BasicDefaultFont",
            "BasicFontSS",
            "BasicFontS",
            "BasicFontSM",
            "BasicFontM",
            "BasicFontML",
            "BasicFontL",
            "BasicFontLL",
            "BasicFontLLL",
            "BasicFontL4",
            "BasicFontMax",
            "InfoTextBlockFontSize",
        };
        // フォント倍率
        public static double FontScale { get; private set; } = 1.0;
        // フォント倍率変更済みかどうか
        public static bool IsChangedFontScale { get; private set; } = false;

        /// <summary>
        /// An explicit static constructor makes the field initializers run just before the first
        /// use of the type rather than at an earlier point the runtime may choose.
        /// </summary>
        static CResourceDictionaryHelper() { }

        /// <summary>
        /// デフォルトフォントサイズをロードする。
        /// </summary>
        private static void LoadDefaultFontSize()
        {
            // Each call appends another copy of every merged dictionary; nothing clears the list
            // first, so repeated calls make it grow.
            foreach (var mergedDictionary in m_applicationResources.MergedDictionaries)
            {
                // Assumes every merged dictionary was loaded from a Source; a dictionary with a
                // null Source makes ToString throw.
                string sourcePath = mergedDictionary.Source.ToString();
                var ressource = new ResourceDictionary();
                // Creating a new dictionary from the same URI rereads the resource file, giving
                // the values as written there.
                ressource.Source = new Uri(sourcePath, UriKind.Relative);
                m_applicationResourcesDefault.MergedDictionaries.Add(ressource);
            }
        }
        private static object GetValue(ResourceDictionary resource, string key)
        {
            // A missing key gives null, which the typed getters turn into 0, 0.0, null or
            // default(FontWeight).
            return resource.Contains(key) ? resource[key] : null;
        }
        private static void SetValue(ResourceDictionary resource, string key, object value)
        {
            // Only keys that already exist are overwritten; an unknown key is ignored without
            // error.
            if (resource.Contains(key))
            {
                resource[key] = value;
            }
        }

        /// <summary>
        /// Applicationのresourcesから指定したKeyの値を取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        /// <returns></returns>
        public static object GetValueObject(string key, bool isDefault = false)
        {
            // isDefault picks the reloaded defaults instead of the live resources.
            return GetValue(isDefault ? m_applicationResourcesDefault : m_applicationResources, key);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyの値を設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">値</param>
        public static void SetValueObject(string key, object value)
        {
            SetValue(m_applicationResources, key, value);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyの値に初期値を設定する。
        /// </summary>
        /// <param name="key"></param>
        public static void ResetValueObject(string key)
        {
            // If the default is missing, null is written over the live value, as long as the live
            // key exists.
            SetValueObject(key, GetValueObject(key, true));
        }


        /// <summary>
        /// Applicationのresourcesから、指定したKeyのString型の値を取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        public static string GetValueString(string key, bool isDefault = false)
        {
            // Null-conditional, so a missing key yields null instead of throwing.
            return GetValueObject(key, isDefault)?.ToString();
        }
        /// <summary>
        /// Applicationのresourcesから、指定したKeyのString型の値を設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">フォントのサイズ値</param>
        public static void SetValueString(string key, string value)
        {
            SetValueObject(key, value);
        }
        /// <summary>
        /// Applicationのresourcesから、指定したKeyのString型の値に初期値を設定する。
        /// </summary>
        /// <param name="key"></param>
        public static void ResetValueString(string key)
        {
            // Goes through ToString on the default, so a non-string default is stored back as its
            // text form.
            SetValueString(key, GetValueString(key, true));
        }

        /// <summary>
        /// Applicationのresourcesから指定したKeyのInt型の値を取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        /// <returns></returns>
        public static int GetValueInt(string key, bool isDefault = false)
        {
            // 値が取得出来ない場合は0を返す
            return int.TryParse(GetValueString(key, isDefault), out int value) ? value : 0;
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのInt型の値を設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">値</param>
        public static void SetValueInt(string key, int value)
        {
            // Stored as a boxed int, not as text; GetValueInt still reads it back through ToString
            // and int.TryParse.
            SetValueObject(key, value);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのInt型の値に初期値を設定する。
        /// </summary>
        /// <param name="key"></param>
        public static void ResetValueInt(string key)
        {
            // A default that does not parse as an integer resets the live value to 0.
            SetValueInt(key, GetValueInt(key, true));
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのInt型の値を足し算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="addend">足す数</param>
        public static void AddValueInt(string key, int addend)
        {
            // Based on the default, not the live value. For example, a default of 10 with an
            // addend of 2 gives 12 on every call.
            SetValueInt(key, GetValueInt(key, true) + addend);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのInt型の値を掛け算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="multiplier">掛ける数</param>
        public static void MultiplyValueInt(string key, int multiplier)
        {
            // Based on the default, so calling it twice with 3 on a default of 4 gives 12 both
            // times, not 36.
            SetValueInt(key, GetValueInt(key, true) * multiplier);
        }

        /// <summary>
        /// Applicationのresourcesから指定したKeyのDouble型の値を取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        public static double GetValueDouble(string key, bool isDefault = false)
        {
            // 値が取得出来ない場合は0.0を返す
            return double.TryParse(GetValueString(key, isDefault), out double value) ? value : 0.0;
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのDouble型の値を設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">値</param>
        public static void SetValueDouble(string key, double value)
        {
            // Stored as a boxed double; reads go back through ToString and double.TryParse using
            // the current culture, so the text round-trips in the same culture.
            SetValueObject(key, value);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのDouble型の値に初期値を設定する。
        /// </summary>
        /// <param name="key"></param>
        public static void ResetValueDouble(string key)
        {
            // A missing or unparsable default becomes 0.0 here.
            SetValueDouble(key, GetValueDouble(key, true));
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのDouble型の値を足し算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="addend">足す数</param>
        public static void AddValueDouble(string key, double addend)
        {
            // Adds to the default, so the result does not depend on earlier adds.
            SetValueDouble(key, GetValueDouble(key, true) + addend);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのDouble型の値を掛け算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="multiplier">掛ける数</param>
        public static void MultiplyValueDouble(string key, double multiplier)
        {
            // Multiplies the default, not the current value, so each call resets any earlier
            // scaling.
            SetValueDouble(key, GetValueDouble(key, true) * multiplier);
        }

        /// <summary>
        /// Applicationのresourcesから、指定したKeyのフォントサイズを取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        public static double GetFontSize(string key, bool isDefault = false)
        {
            // Font sizes are plain double resources, so this is only the double getter under
            // another name.
            return GetValueDouble(key, isDefault);
        }
        /// <summary>
        /// Applicationのresourcesから、指定したKeyのフォントサイズを設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">フォントのサイズ値</param>
        public static void SetFontSize(string key, double value)
        {
            // Catches zero and negative sizes, including the 0 that comes from a missing default;
            // those are written as 0.01 instead.
            if (value <= 0)
            {
                value = 0.01;   // 0だとアプリケーション内で使用された際にエラーが発生するので0.01にする
            }
            SetValueDouble(key, value);
        }
        /// <summary>
        /// Applicationのresourcesから、指定したKeyのフォントサイズに初期値を設定する。
        /// </summary>
        /// <param name="key"></param>
        public static void ResetFontSize(string key)
        {
            // Routes through SetFontSize, so a missing default ends up as 0.01 rather than 0.
            SetFontSize(key, GetFontSize(key, true));
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのフォントサイズを足し算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="addend">足す数</param>
        public static void AddFontSize(string key, double addend)
        {
            // Example: default 12, addend -14 gives -2, which the clamp in SetFontSize turns into
            // 0.01.
            SetFontSize(key, GetFontSize(key, true) + addend);
        }
        /// <summary>
        /// Applicationのresourcesに、指定したKeyのフォントサイズを掛け算する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="multiplier">掛ける数</param>
        public static void MultiplyFontSize(string key, double multiplier)
        {
            // Example: default 12 with multiplier 1.5 writes 18 into the live resources.
            SetFontSize(key, GetFontSize(key, true) * multiplier);
        }

        /// <summary>
        /// Applicationのresourcesから、指定したKeyのフォントの太さを取得する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDefault">default値を取得する場合はtrue</param>
        public static FontWeight GetFontWeight(string key, bool isDefault = false)
        {
            var value = GetValueObject(key, isDefault);
            // A missing key or a value of another type falls through to default(FontWeight).
            if (value is FontWeight fw)
            {
                return fw;
            }
            return default(FontWeight);
        }
        /// <summary>
        /// Applicationのresourcesから、指定したKeyのフォントの太さを設定する。
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value">フォントの太さ</param>
        public static void SetFontWeight(string key, FontWeight value)
        {
            // Like every setter here, it is ignored if the key is not already in the live
            // resources.
            SetValueObject(key, value);
        }

        /// <summary>
        /// フォントサイズ倍率を設定する
        /// </summary>
        /// <param name="scale">フォントサイズ倍率</param>
        public static void SetFontScale(double scale)
        {
            // MergedDictionariesのデフォルトフォントサイズが変更されている可能性があるので違うパスより読み込む
            LoadDefaultFontSize();

            // フォントサイズを変更
            FontScale = scale;
            // Each listed key is set to its default times scale, so calling this again with a
            // different scale replaces the old one rather than multiplying it.
            foreach (string key in FONT_KEYS)
            {
                MultiplyFontSize(key, scale);
            }
            // Stays true from the first call on; neither method sets it back to false.
            IsChangedFontScale = true;
        }

        /// <summary>
        /// フォントサイズ倍率を初期化する
        /// </summary>
        public static void ResetFontScale()
        {
            // Defaults are loaded only the first time, because ResetFontSize needs them and they
            // do not change afterwards.
            if (m_applicationResourcesDefault.MergedDictionaries.Count == 0)
            {
                LoadDefaultFontSize();
            }
            // フォントサイズを変更
            FontScale = 1.0;
            // Writes each default back through SetFontSize, so a missing default becomes 0.01.
            foreach (string key in FONT_KEYS)
            {
                ResetFontSize(key);
            }
            // Also set to true on reset, so it records that a scale change ran, not that the scale
            // differs from 1.0.
            IsChangedFontScale = true;
        }
    }
}
