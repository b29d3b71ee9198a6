/*
 * Builds a tree of tagged timing intervals and reports it as an indented chronological log plus a
 * list of the longest intervals. Each node starts open, with begin and end set to the same time,
 * and SetEndTime closes it. AddChild links nodes into the tree. RecurseNodeFunc walks the tree
 * pre-order and hands each node to a functor, which GetLongestResults uses to collect the slowest
 * nodes.
 */
using System.Collections;
using System.Collections.Generic;
using System;

/*
 * 
 * Profiling event Node helper class 
 * 
 */ 

public class ProfilingEventNode
{
    public string Tag;
    /// <summary>
    /// True while the interval is open; SetEndTime clears it.
    /// </summary>
    public bool IsBegin;
    public int NumFrames;
    public TimeSpan TimeBegin;
    public TimeSpan TimeEnd;

    public ProfilingEventNode Parent;
    public List<ProfilingEventNode>
        Children;

    /// <summary>
    /// Root node with zero time and the tag "root".
    /// </summary>
    public ProfilingEventNode()
    {
        Init(new TimeSpan(), "root", true);
    }

    public ProfilingEventNode(TimeSpan time, string tag, bool isBegin)
    {
        Init(time, tag, isBegin);
    }

    /// <summary>
    /// Until SetEndTime runs, begin and end are equal, so an open node reports a zero duration.
    /// </summary>
    public TimeSpan TimeSpan
    {
        get { return TimeEnd - TimeBegin; }
    }
    public long Ticks
    {
        get { return TimeSpan.Ticks; }
    }

    public void Init(TimeSpan time, string tag, bool isBegin)
    {
        Children = new List<ProfilingEventNode>();
        Parent = null;
        TimeBegin = time;
        TimeEnd = time;
        Tag = tag;
        IsBegin = isBegin;
    }
    /// <summary>
    /// Only the first call records an end time; later calls keep that time and log an error.
    /// </summary>
    public void SetEndTime(TimeSpan time)
    {
        if (IsBegin)
          TimeEnd = time;
        else
          GameFlow.LogError("Profiling: SetEndTime() called more  than once");

        IsBegin = false;
    }

    /// <summary>
    /// Returns a newline followed by num tabs, so each log line starts on its own row, indented by
    /// depth.
    /// </summary>
    public string Pad(int num)
    {
        string str = "\n";
        for (int i = 0; i < num; i++)
            str += "\t";
        return str;
    }

    public void AddChild(ref ProfilingEventNode newNode)
    {
        Children.Add(newNode);
        newNode.Parent = this;
    }
    /// <summary>
    /// Emits this node's begin line, then each child's block one tab deeper, then this node's end
    /// line with the duration.
    /// </summary>
    public string RecurseNodeString(int recurse)
    {
        string str = string.Empty;
        str = Pad(recurse) + Tag + " Begin=" + TimeBegin.ToString();

        foreach (ProfilingEventNode p in Children)
        {
            str += p.RecurseNodeString(recurse + 1);
        }

        TimeSpan duration = TimeEnd - TimeBegin;

        str += Pad(recurse) + Tag + " End=" + TimeEnd.ToString() +
                "     Duration=" + (duration).ToString();
        return str;
    }
    /// <summary>
    /// Visits this node before its children; the functor's return value is not used.
    /// </summary>
    public void RecurseNodeFunc(int recurse,IProfileNodeFunctor func)
    {
        func.Run(this);
        foreach (ProfilingEventNode p in Children)
        {
            p.RecurseNodeFunc(recurse+1, func);
        }
    }
    public interface IProfileNodeFunctor
    {
        bool Run(ProfilingEventNode enode);
    };

    public List<ProfilingEventNode> GetLongestResults(int numResults)
    {
        GetLongestResultsFunc func = new GetLongestResultsFunc(numResults);
        this.RecurseNodeFunc(0, func);
        return func.SortedLongestResults;
    }
    /// <summary>
    /// Keeps the first nresults nodes visited, then lets each later node replace the first stored
    /// node that has fewer ticks. With two slots holding 5 and 9 ticks, a node of 7 replaces the 5;
    /// a following node of 6 beats neither 7 nor 9 and is dropped.
    /// </summary>
    public class GetLongestResultsFunc : IProfileNodeFunctor
    {
        public List<ProfilingEventNode>_longestNodes;
        int _nresults = 10;

        public GetLongestResultsFunc(int nresults)
        {
            _longestNodes = new List<ProfilingEventNode>();
            _nresults = nresults; 
        }
        bool IProfileNodeFunctor.Run(ProfilingEventNode enode)
        {
            if (_longestNodes.Count < _nresults)
            {
                _longestNodes.Add(enode);
            }
            else
            {
                for (int i = 0; i < _longestNodes.Count; i++)
                {
                    if (_longestNodes[i].Ticks < enode.Ticks)
                    {
                        _longestNodes[i] = enode;
                        break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns a sorted copy with the longest first, leaving the collected list untouched.
        /// </summary>
        public List<ProfilingEventNode> SortedLongestResults
        {
            get
            {
                List<ProfilingEventNode> l = new List<ProfilingEventNode>();

                l.AddRange(_longestNodes);
                l.Sort(new LongestTimeSorter());

                return l;
            }
        }
        private class LongestTimeSorter : IComparer<ProfilingEventNode>
        {
            public LongestTimeSorter()
            {
            }
            public int Compare(ProfilingEventNode a, ProfilingEventNode b)
            {
                if (a.Ticks > b.Ticks)
                    return -1;
                else if (a.Ticks < b.Ticks)
                    return 1;
                 return 0;
            }
            public static IComparer SortByLongestTime()
            {
                return (IComparer)new LongestTimeSorter();
            }
        }
    }

	/// <summary>
	/// Puts the ten longest nodes first, with this node among the candidates, and the full
	/// chronological log of the tree after them.
	/// </summary>
	public override string ToString ()
	{
		string dumpTxt = "\nComplete chronological log:\n" + RecurseNodeString(0);

		string longestDumpTxt = string.Empty;
		longestDumpTxt += "\n\n10 Longest tasks profiled:\n\n";
		List<ProfilingEventNode> l = GetLongestResults (10);
		foreach (ProfilingEventNode ln in l) {
			longestDumpTxt += ln.Tag + "=" + ln.TimeSpan.ToString () + "\n";
		}
		longestDumpTxt += "\n\n";
		return longestDumpTxt + dumpTxt;
	}
	public string GetString()
	{
		return RecurseNodeString (0);
	}
}
