/*
 * Keeps a serializable, observable list of assembly references with at most one entry per file
 * path, and guards each operation with one lock. The lock is static, so all instances share it and
 * operations on different collections wait for each other. Callers get snapshots as path lists or
 * as assembly info looked up in a shared cache.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using List = System.Collections.Generic.List<string>;
using List2 = System.Collections.Generic.List<BradeZo.Modules.ScriptEditor.CompilerAsset.AssemblyInfo>;
namespace BradeZo.Modules.ScriptEditor
{
    [DataContract]
    public class AssemblyReferenceCollection
    {
        /// <summary>
        /// Only this collection is serialized, and the lock is static, so a deserialized object
        /// uses the same shared lock.
        /// </summary>
        [DataMember]
        public ObservableCollection<AssemblyReference> ReferenceAssCollection { get; set; } = new ObservableCollection<AssemblyReference>();

        private static readonly object lockReferenceAssCollection = new object();

        //--------------------------------------------------------
        // コレクションの追加
        //--------------------------------------------------------
        public void Add(AssemblyReference reference)
        {
            lock (lockReferenceAssCollection)
            {
                // The check is by file path, so a second reference to an already listed file is
                // ignored even if it is a different object.
                var item = ReferenceAssCollection.Where(x => x.FilePath == reference.FilePath).FirstOrDefault();
                if (item != null) return;
                if (ReferenceAssCollection.Contains(reference) == false) ReferenceAssCollection.Add(reference);
            }                
        }

        //--------------------------------------------------------
        // コレクションの削除
        //--------------------------------------------------------
        public void Remove(AssemblyReference reference)
        {
            lock (lockReferenceAssCollection)
            {
                var item = ReferenceAssCollection.Where(x => x.FilePath == reference.FilePath).FirstOrDefault();
                if (item == null) return;
                // Removal goes through Contains, so a different object with the same path is
                // removed only if its equality matches a stored item.
                if (ReferenceAssCollection.Contains(reference) == true) ReferenceAssCollection.Remove(reference);
            }
        }

        //--------------------------------------------------------
        // コレクションをクリア
        //--------------------------------------------------------
        public void Clear()
        {
            lock (lockReferenceAssCollection)
            {
                ReferenceAssCollection.Clear();
            }
        }

        //--------------------------------------------------------
        // 指定アセンブリリストにコピーする
        //--------------------------------------------------------
        public void CopyTo(AssemblyReferenceCollection collection)
        {
            lock (lockReferenceAssCollection)
            {
                // The target is emptied first, so it ends up holding exactly this collection's
                // items, the same objects and not copies. Its Add takes the same static lock again
                // on this thread, which the lock allows.
                collection.Clear();
                foreach (var item in ReferenceAssCollection)
                {
                    collection.Add(item);
                }
            }
        }

        //--------------------------------------------------------
        // コレクション数を取得
        //--------------------------------------------------------
        public int Count
        {
            get { lock (lockReferenceAssCollection) { return ReferenceAssCollection.Count; } }
        }

        // ファイルパスの一覧を取得する
        public List ToStringList
        {
            get
            {
                lock (lockReferenceAssCollection)
                {
                    // A new list is built inside the lock, so callers can iterate it while the
                    // collection changes.
                    return ReferenceAssCollection.Select(x => x.FilePath).ToList();
                }
            }
        }

        // アセンブリ情報の一覧を取得する
        public List2 ToInfoList
        {
            get
            {
                lock (lockReferenceAssCollection)
                {
                    var list = new List2();
                    foreach (var reference in ReferenceAssCollection)
                    {
                        // Paths for which the cache returns null are left out, so this list can be
                        // shorter than Count.
                        var asm = AssemblyCacheAsset.Cache[reference.FilePath];
                        if (asm != null) list.Add(asm);
                    }
                    return list;
                }
            }
        }
    }
}
