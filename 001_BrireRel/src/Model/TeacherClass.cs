/*
 * Holds one class's id and name, its grade, a selection flag, a message count and a student count
 * as values that notify listeners when they change. Each setter stores a new value only when it
 * differs from the current one, then raises PropertyChanged with the property's name through
 * OnPropertyChanged, so writing an unchanged value sends no event. Handlers live in one delegate
 * field that add and remove update without locks, and OnPropertyChanged reads that field once
 * before invoking it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrireRel.Model
{
    public class TeacherClass : INotifyPropertyChanged
    {
        public TeacherClass()
        {

        }
        int _cid;
        /// <summary>
        /// Returning early on an equal value keeps bound listeners from reacting to writes that
        /// change nothing.
        /// </summary>
        public int ClassId { get { return _cid; }set {
                if (_cid == value)
                    return;
                _cid = value;
                OnPropertyChanged("ClassId");
            } }
        string _cname;
        public string ClassName{ get { return _cname; }set {
                // Ordinal comparison treats two nulls as equal, so setting null over null raises
                // nothing, while null to an empty string counts as a change.
                if (String.Equals( _cname,value,StringComparison.Ordinal))
                    return;
                _cname = value;
                OnPropertyChanged("ClassName");
            } }
        int _gid;
        public int GradeId { get { return _gid; }set {
                if (_gid == value)
                    return;
                _gid = value;
                OnPropertyChanged("GradeId");
            } }
        string _gname;
        public string GradeName{ get { return _gname; }set {
                if (String.Equals(_gname, value, StringComparison.Ordinal))
                    return;
                _gname = value;
                OnPropertyChanged("GradeName");
            } }
        bool _selected;
        public bool Selected { get { return _selected; }set {
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged("Selected");
            } }
        int _msgCount;
        public int MessageCount { get { return _msgCount; }set {
                if (_msgCount == value)
                    return;
                _msgCount = value;
                OnPropertyChanged("MessageCount");
            } }
        int _sCount;
        public int StudentCount { get { return _sCount; }set {
                if (_sCount == value)
                    return;
                _sCount = value;
                OnPropertyChanged("StudentCount");
            } }

        /// <summary>
        /// Keeps the subscriber list out of the serialized data.
        /// </summary>
        [NonSerialized]
        PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free add: combine the handler into a snapshot, then swap it in only if the
            // field still holds that snapshot; if another thread changed it meanwhile, retry with
            // the newer value so neither update is lost.
            add
            {
                PropertyChangedEventHandler propertyChanged = this.propertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, handler2);
                }
                while (propertyChanged != handler2);
            }
            // Same compare-and-swap loop as add; removing an absent handler leaves the list
            // unchanged.
            remove
            {
                PropertyChangedEventHandler propertyChanged = this.propertyChanged;
                PropertyChangedEventHandler handler2;
                do
                {
                    handler2 = propertyChanged;
                    PropertyChangedEventHandler handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
                    propertyChanged = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, handler3, handler2);
                }
                while (propertyChanged != handler2);
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a concurrent removal of the last handler cannot null the
            // delegate between the check and the call.
            PropertyChangedEventHandler propertyChanged = this.propertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
