/*
 * Keeps named Variable objects in a dictionary keyed by registration name and hands each out as an
 * IVariableReader or IVariableWriter view of the same stored object, so a writer's Data change is
 * seen by every reader of that name. Regist adds entries and resolves one name clash with a
 * suffix. TryUpdate and TryRead wrap the lookups and report a missing name as false. Clone builds
 * a separate holder from Variable.Clone of each entry, and enumeration yields the stored
 * variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VariableSpace
{
    public class VariableHolder : IEnumerable<Variable>
    {
        public VariableHolder Clone()
        {
            var cloneDic = new VariableHolder();

            foreach (var item in m_DicVariable)
            {
                // Keys are copied as stored, including any "_1" suffix, so lookups in the clone
                // match the original.
                cloneDic.m_DicVariable[item.Key] = item.Value.Clone();
            }

            return cloneDic;
        }

        /// <summary>
        /// 変数を登録
        /// 登録名が既存で重複していると、後から登録したものに接尾語 "_1"をつける
        /// </summary>
        /// <param name="src">登録する変数</param>
        public void Regist(Variable src)
        {
            // A null variable is ignored.
            if (src == null) return;

            try
            {
                string name = src.Name; // 同名があり登録されている場合、nameには登録名と異なる値をとる可能性あり

                // 指定した変数名が登録済みならば、"_1"をつける
                if (m_DicVariable.ContainsKey(name))
                {
                    // Only one suffix is tried. On the first clash the variable is stored under
                    // name_1 but keeps its own Name, so a lookup by the plain name still returns
                    // the earlier one. If name_1 is also taken, Add throws, and the catch writes
                    // the message to the console, leaving the variable unregistered.
                    name += "_1";
                }

                m_DicVariable.Add(name, src);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 変数を取得
        /// </summary>
        /// <param name="strVariableName">取得する変数の名前</param>
        /// <returns>登録された変数情報。なければnull</returns>
        private Variable Get(string strVariableName)
        {
            if (m_DicVariable.ContainsKey(strVariableName))
            {
                return m_DicVariable[strVariableName];
            }

            return null;
        }

        /// <summary>
        /// データ読み出し用変数インターフェースを取得
        /// </summary>
        /// <param name="strVariableName">取得する変数の名前</param>
        /// <returns>登録されたデータ読み出し用変数インターフェース。なければnull</returns>
        public IVariableReader GetReaderIf(string strVariableName)
        {
            // Both the reader and the writer interface are the stored Variable itself, so no copy
            // is made.
            return Get(strVariableName);
        }

        /// <summary>
        /// データ書き込み用変数インターフェースを取得
        /// </summary>
        /// <param name="strVariableName">取得する変数の名前</param>
        /// <returns>登録されたデータ書き込み用変数インターフェース。なければnull</returns>
        public IVariableWriter GetWriterIf(string strVariableName)
        {
            return Get(strVariableName);
        }

        /// <summary>
        /// IEnumerable<Variable>の実装
        /// → foreach()での用途を想定
        /// </summary>
        /// <returns>列挙子</returns>
        public IEnumerator<Variable> GetEnumerator()
        {
            // Values are yielded lazily from the live dictionary, so registering during a foreach
            // makes the dictionary enumerator throw InvalidOperationException.
            foreach (var item in m_DicVariable) 
            {
                yield return item.Value;
            }
        }

        /// <summary>
        /// IEnumerableの実装
        /// </summary>
        /// <returns>列挙子</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// 変数格納用ディクショナリ
        /// </summary>
        private Dictionary<string, Variable> m_DicVariable = new Dictionary<string, Variable>();

        /// <summary>
        /// 変数名を指定してデータを更新。
        /// IVariableWriterを取得してDataプロパティをセットする。
        /// </summary>
        /// <param name="strName">変数名</param>
        /// <param name="objData">更新データ</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool TryUpdate(string strName, object objData)
        {
            IVariableWriter v = GetWriterIf(strName);

            if (v != null)
            {
                v.Data = objData;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 変数名を指定してデータを読み取り。
        /// IVariableReaderを取得してDataプロパティをセットする。
        /// </summary>
        /// <param name="strName">変数名</param>
        /// <param name="objData">読み取りデータ(null or object)</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool TryRead(string strName, out object objData)
        {
            // objData is null whenever false is returned; true with null data means the name
            // exists but holds null.
            objData = null;
            IVariableReader v = GetReaderIf(strName);

            if (v != null)
            {
                objData = v.Data;
                return true;
            }

            return false;
        }
    }
}
