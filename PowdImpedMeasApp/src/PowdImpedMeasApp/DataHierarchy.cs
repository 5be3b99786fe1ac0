/*
 * Builds a tree in which each node carries a property object and a collection of child nodes. The
 * property's Owner points back to its node, and each child's Parent points to the node above it.
 * Copy rebuilds the child list recursively.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// 階層データ（プロパティと子階層を持つ木の節）
    /// </summary>
    /// <typeparam name="T">節のプロパティ</typeparam>
    [XmlInclude(typeof(DataPageViewerFile))]
    public class DataHierarchy<T> : DataCommon<DataHierarchy<T>>
        where T : DataCommon<T>, IDataHierarchyProperty<T>, new()
    {
        #region メンバ変数
        private T m_property;
        #endregion

        #region プロパティ
        /// <summary>
        /// 節のプロパティ（所属する階層はこの節）
        /// </summary>
        public T Property
        {
            get { return m_property; }
            set
            {
                // Owner is set whenever a non-null property is assigned, so the back-reference
                // always matches the node that holds the property.
                m_property = value;
                if (m_property != null)
                {
                    m_property.Owner = this;
                }
                NotifyPropertyChanged(nameof(Property));
            }
        }

        /// <summary>
        /// 親階層（最上位は null）
        /// </summary>
        [XmlIgnore]
        public DataHierarchy<T> Parent { get; set; }

        /// <summary>
        /// 子階層
        /// </summary>
        public ObservableCollection<DataHierarchy<T>> Child { get; } = new ObservableCollection<DataHierarchy<T>>();
        #endregion

        #region メソッド
        /// <summary> 初期化 </summary>
        public override void Initialize()
        {
            // A missing property is created first, so Property is non-null after Initialize.
            if (Property == null)
            {
                Property = new T();
            }
            Property.Initialize();
            Child.Clear();
        }

        /// <summary> コピー（子階層は同じ型の節を作って複製する） </summary>
        public override void Copy(DataHierarchy<T> src)
        {
            // Property must already be non-null here, because Copy is called on it.
            Child.Clear();
            Property.Copy(src.Property);
            foreach (var srcChild in src.Child)
            {
                // CreateChild is virtual so that a derived tree creates children of its own type.
                // Parent is set and the child is added before its Copy runs, so the recursion
                // fills a node that is already linked into this tree.
                DataHierarchy<T> child = CreateChild();
                child.Parent = this;
                Child.Add(child);
                child.Copy(srcChild);
            }
        }

        /// <summary>
        /// 子階層の節を作る
        /// </summary>
        protected virtual DataHierarchy<T> CreateChild()
        {
            return new DataHierarchy<T>();
        }
        #endregion
    }
}
