/*
 * Keeps a parent visual's children in the order set by a BaseVisualComparer by inserting each new
 * visual at a position found through a linear scan, not by sorting afterwards. A
 * recursive ReaderWriterLockSlim guards the inner VisualCollection. Reads take a read lock unless
 * the calling thread already holds the write lock, and mutations take the write lock and release
 * it in finally only if it was acquired. Add finds the index and inserts under one write lock. Sort
 * rebuilds the order by clearing and re-adding every visual under one write lock.
 */
using System;
using System.Collections;
using System.Windows.Media;
using System.Threading;

namespace DrawingTool;

public class SortedVisualCollection : IEnumerable
{
    BaseVisualComparer comparer;
    /// <summary>
    /// Created with the owning visual as parent, so every inserted visual becomes a child of that
    /// visual.
    /// </summary>
    VisualCollection visualCollection;
    ReaderWriterLockSlim readerWriterLockSlim;//多线程操作才需要，单线程不需要

    public Visual this[int index]
    {
        get
        {
            try
            {
                // By default ReaderWriterLockSlim does not let a thread that holds the write lock
                // also enter a read lock, so the read lock is skipped in that case. The finally
                // block exits only a read lock that was actually taken.
                if (!readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.EnterReadLock();
                }
                if (index > Count)
                    throw new ArgumentOutOfRangeException("index");
                return visualCollection[index];
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }
    }

    public int Count
    {
        get
        {
            // Read without taking the lock.
            return visualCollection.Count;
        }
    }

    public SortedVisualCollection(Visual visual, BaseVisualComparer comparer)
    {
        visualCollection = new VisualCollection(visual);
        this.comparer = comparer;
        readerWriterLockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    }

    #region Remove&Clear

    /// <summary>
    /// 移除指定索引的可视对象。
    /// </summary>
    /// <param name="index"></param>
    public void Remove(int index)
    {
        try
        {
            readerWriterLockSlim.EnterWriteLock();
            visualCollection.RemoveAt(index);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // This check stops a failed EnterWriteLock from being followed by ExitWriteLock on a
            // lock this thread does not hold, which would throw and replace the original
            // exception.
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// 移除指定的可视对象
    /// </summary>
    /// <param name="visual"></param>
    public void Remove(Visual visual)
    {
        try
        {
            readerWriterLockSlim.EnterWriteLock();
            visualCollection.Remove(visual);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// 清除当前所有可视对象。
    /// </summary>
    public void Clear()
    {
        try
        {
            readerWriterLockSlim.EnterWriteLock();
            visualCollection.Clear();
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    #endregion Remove&Clear

    #region Modify&Add

    /// <summary>
    /// 添加可视对象。此方法与Adde区分不同。此方法添加时不会重新排序。
    /// </summary>
    /// <param name="visual"></param>
    public void Add(Visual visual)
    {
        try
        {
            // The insertion point is found first, so the new visual lands after every item that
            // it does not compare less than and before the first one that it does. Existing items
            // keep their relative order.
            readerWriterLockSlim.EnterWriteLock();
            int index = FindVisualIndex(visual);
            InnerAdd(index, visual);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// 添加可视对象。此方法与Adde区分不同。此方法添加时不会重新排序。
    /// </summary>
    /// <param name="index"></param>
    /// <param name="visual"></param>
    void InnerAdd(int index, Visual visual)
    {
        try
        {
            readerWriterLockSlim.EnterWriteLock();
            visualCollection.Insert(index, visual);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    #endregion Modify&Add

    #region CopyTo

    /// <summary>
    /// 复制从指定的位置开始直到集合末尾的可视对象。
    /// </summary>
    /// <param name="visuals"></param>
    /// <param name="length"></param>
    public void CopyTo(Visual[] visuals, int length)
    {
        try
        {
            if (!readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.EnterReadLock();
            }
            if (length > Count)
                throw new ArgumentOutOfRangeException("length");
            int newIndex = 0;
            // Copies from index length to the end into visuals, starting at 0. With Count 5 and
            // length 2, items 2, 3 and 4 go to visuals[0..2], and a length equal to Count copies
            // nothing.
            for (int i = length; i < Count; i++)
            {
                if (newIndex > visuals.Length)
                    throw new OutOfMemoryException("visuals");
                visuals[newIndex] = visualCollection[i];
                newIndex++;
            }
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsReadLockHeld)
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }
    }

    #endregion CopyTo

    #region Sort

    /// <summary>
    /// 找到添加的正确索引位置。
    /// </summary>
    /// <param name="visual"></param>
    /// <returns></returns>
    public int FindVisualIndex(Visual visual)
    {
        try
        {
            if (!readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.EnterReadLock();
            }
            // An empty collection, or a visual that compares less than the first item, gives 0.
            int result = 0;//默认添加到第一个位置
            for (int i = 0; i < visualCollection.Count; i++)
            {
                Visual Svisual = visualCollection[i];
                // The scan stops at the first item the new visual is less than, so a new item goes
                // after existing equal ones. With keys [1,3,5], a new 3 sets result to 2 at i=1
                // and breaks at i=2, so it is placed after the existing 3.
                if (comparer.Compare(visual, Svisual) < 0)
                {
                    break;
                }
                result = i + 1;
            }
            return result;
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsReadLockHeld)
            {
                readerWriterLockSlim.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// 设置新的排序方式
    /// </summary>
    /// <param name="newComparer"></param>
    public void SetComparer(BaseVisualComparer newComparer)
    {
        if (newComparer == null)
            throw new ArgumentNullException("newComparer");
        // The comparer is replaced before Sort so the rebuild uses the new order.
        comparer = newComparer;
        Sort();
    }

    /// <summary>
    /// 根据比较器排序当前对象。
    /// </summary>
    public void Sort()
    {
        try
        {
            // The visuals are copied into an array before Clear because Clear empties the only
            // list holding them. Each Add then re-inserts into the growing collection, an
            // insertion sort costing O(n²) comparisons. Since a new item goes after equal ones,
            // two equal visuals A then B come back as A then B.
            readerWriterLockSlim.EnterWriteLock();
            Visual[] visuals = new Visual[Count];
            for (int i = 0; i < visualCollection.Count; i++)
            {
                visuals[i] = visualCollection[i];
            }
            Clear();
            foreach (Visual visual in visuals)
            {
                Add(visual);
            }
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (readerWriterLockSlim.IsWriteLockHeld)
            {
                readerWriterLockSlim.ExitWriteLock();
            }
        }
    }

    #endregion Sort

    #region Interface

    public IEnumerator GetEnumerator()
    {
        // Enumerates the inner collection directly, without taking the lock.
        return visualCollection.GetEnumerator();
    }

    #endregion Interface
}
