// Stand-in for the MVVM tool library the suite builds on: view model base, commands, live
// collections and a string extension, with only the members VoModule uses.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and notifies; returns false when the value was already there.
        /// </summary>
        protected bool SetProperty<T>(T value, ref T field, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(value, field))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// A command whose CanExecute is asked again only when Update is called.
    /// </summary>
    public class ManualCommand : ICommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;

        public ManualCommand(Action execute, Func<bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public virtual event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            m_execute();
        }

        public void Update()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A command whose CanExecute WPF asks again whenever it requeries its commands.
    /// </summary>
    public class Command : ManualCommand
    {
        public Command(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        public override event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

    /// <summary>
    /// A command that hands its parameter on; it can always run.
    /// </summary>
    public class GenericManualCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public GenericManualCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }
    }
}

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    public interface IObservableCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged
    {
    }
}

namespace Seldavex.MvvmTools.Collections
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>
    {
    }

    /// <summary>
    /// One live list of several sources, the items of source 0 first, then those of source 1, and so on.
    /// </summary>
    public class MergingObservableCollection<T> : ObservableCollection<T>
    {
        private readonly List<IObservableCollection<T>> m_sources = new List<IObservableCollection<T>>();
        /// <summary>
        /// The items of each source as they stand in this list.
        /// </summary>
        private readonly List<List<T>> m_parts = new List<List<T>>();

        /// <summary>
        /// Puts source in place of the one at index; a replaced source that is IDisposable is disposed.
        /// </summary>
        public void SetCollection(int index, IObservableCollection<T> source)
        {
            while (m_sources.Count <= index)
            {
                m_sources.Add(null);
                m_parts.Add(new List<T>());
            }
            var old = m_sources[index];
            if (old != null)
                old.CollectionChanged -= OnSourceChanged;
            m_sources[index] = source;
            if (source != null)
                source.CollectionChanged += OnSourceChanged;
            Synchronize(index);
            (old as IDisposable)?.Dispose();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Synchronize(m_sources.IndexOf((IObservableCollection<T>)sender));
        }

        /// <summary>
        /// Brings the part of one source in step item by item, so that items which stay are not
        /// removed and selections on them survive.
        /// </summary>
        private void Synchronize(int index)
        {
            var items = m_sources[index]?.ToList() ?? new List<T>();
            var part = m_parts[index];
            int offset = m_parts.Take(index).Sum(p => p.Count);
            for (int i = part.Count - 1; i >= 0; i--)
            {
                if (!items.Contains(part[i]))
                {
                    part.RemoveAt(i);
                    RemoveAt(offset + i);
                }
            }
            for (int i = 0; i < items.Count; i++)
            {
                int at = part.IndexOf(items[i]);
                if (at == -1)
                {
                    part.Insert(i, items[i]);
                    Insert(offset + i, items[i]);
                }
                else if (at != i)
                {
                    part.RemoveAt(at);
                    part.Insert(i, items[i]);
                    Move(offset + at, offset + i);
                }
            }
        }
    }

    /// <summary>
    /// A live mirror of a source with each item converted.
    /// </summary>
    public class ConverterObservableCollection<TSource, TTarget> : ObservableCollection<TTarget>, IDisposable
    {
        private readonly IObservableCollection<TSource> m_source;
        private readonly Func<TSource, TTarget> m_convert;
        private readonly bool m_disposeDropped;

        /// <param name="disposeDropped">True: converted items that are dropped are disposed.</param>
        public ConverterObservableCollection(IObservableCollection<TSource> source, Func<TSource, TTarget> convert, bool disposeDropped)
        {
            m_source = source;
            m_convert = convert;
            m_disposeDropped = disposeDropped;
            foreach (var item in source)
                Add(convert(item));
            source.CollectionChanged += OnSourceChanged;
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < args.NewItems.Count; i++)
                        Insert(args.NewStartingIndex + i, m_convert((TSource)args.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < args.OldItems.Count; i++)
                        Drop(args.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    Drop(args.OldStartingIndex);
                    Insert(args.NewStartingIndex, m_convert((TSource)args.NewItems[0]));
                    break;
                case NotifyCollectionChangedAction.Move:
                    Move(args.OldStartingIndex, args.NewStartingIndex);
                    break;
                default:
                    while (Count > 0)
                        Drop(0);
                    foreach (var item in m_source)
                        Add(m_convert(item));
                    break;
            }
        }

        private void Drop(int index)
        {
            var item = this[index];
            RemoveAt(index);
            if (m_disposeDropped)
                (item as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Stops following the source and drops every item.
        /// </summary>
        public void Dispose()
        {
            m_source.CollectionChanged -= OnSourceChanged;
            while (Count > 0)
                Drop(0);
        }
    }

    /// <summary>
    /// A live mirror of a source, kept sorted by the comparison.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IObservableCollection<T> m_source;
        private readonly Comparison<T> m_comparison;

        public SortedObservableCollection(IObservableCollection<T> source, Comparison<T> comparison)
        {
            m_source = source;
            m_comparison = comparison;
            Synchronize();
            source.CollectionChanged += (sender, args) => Synchronize();
        }

        private void Synchronize()
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (!m_source.Contains(this[i]))
                    RemoveAt(i);
            }
            foreach (var item in m_source)
            {
                if (Contains(item))
                    continue;
                int at = 0;
                while (at < Count && m_comparison(this[at], item) <= 0)
                    at++;
                Insert(at, item);
            }
        }
    }
}

namespace Seldavex.MvvmTools.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsNoCase(this string text, string value)
        {
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1;
        }
    }
}
