/*
 * Builds a tree of timed events against a single Stopwatch: RecordProfilingEventBegin adds a child
 * under CurrentNode and descends into it, RecordProfilingEventEnd closes the node with the
 * matching tag and climbs back to its parent, and CountFrame adds a frame to whichever node is
 * open. Begin and End calls are expected to pair in nested order. The report renders
 * ProfilingRootNode to text for the console or a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public class Profiling
{
	public List<ProfilingEventNode> ProfileNodes = new List<ProfilingEventNode>();
	public ProfilingEventNode ProfilingRootNode = new ProfilingEventNode();
	private Stopwatch m_stopWatch = new Stopwatch();
	private Stopwatch m_error_StopWatch = new Stopwatch();
	public ProfilingEventNode CurrentNode;
	private bool m_bprofiling;


#region sub-classes

	private enum ProfilingMode
	{
		Cumulative,
		Nested,
		Flat
	};


#endregion

#region constructor
	public Profiling()
	{
		// Recording is on from construction, but the stopwatch only runs after StartProfiling, so
		// events recorded earlier carry zero elapsed time.
		m_bprofiling = true;
		ProfilingRootNode = new ProfilingEventNode();
		CurrentNode = ProfilingRootNode;
	}
#endregion	

#region class_properties	

	public TimeSpan CumulativeMeasurementError
	{
		get { return m_error_StopWatch.Elapsed; }
	}
#endregion

#region class_methods
	public void StartProfiling()
	{
		m_bprofiling = true;
		m_stopWatch.Start();
	}
	
	public void StopProfiling()
	{
		m_bprofiling = false;
		m_stopWatch.Stop();
	}


	public void RecordProfilingEventBegin(string tag)
	{
		if (!m_bprofiling)
		{
			return;
		}

		// new node
		if (tag != CurrentNode.Tag)
		{
			ProfilingEventNode newNode = new ProfilingEventNode(m_stopWatch.Elapsed, tag, true);

			CurrentNode.AddChild(ref newNode);
			CurrentNode = newNode;
		}
		else
		{
			GameFlow.LogError("Cumulative calls not supported yet");
		}
	}

	
	public void RecordProfilingEventEnd(string tag)
	{
		if (!m_bprofiling)
		{
			return;
		}

		// End must name the open node; any other tag is logged and CurrentNode stays where it is.
		if (tag != CurrentNode.Tag)
		{
			GameFlow.LogError("Misplaced ProfilingEvent End was recorded for " + tag + "CurrentNode=" + CurrentNode.Tag);
		}
		else if (CurrentNode != null && CurrentNode.IsBegin)
		{
			// finalize node, then move back up the graph
			CurrentNode.SetEndTime(m_stopWatch.Elapsed);
			CurrentNode = CurrentNode.Parent;
		}
	}

	public void CountFrame()
	{
		if (CurrentNode != null)
		{
			++CurrentNode.NumFrames;
		}
	}
	
#endregion

#region accessors
	public override string ToString()
	{
		string pp = "\n-------------------------------------------------------------------------------";
		
		string ProfilingReport = pp;
		
		ProfilingReport += ProfilingRootNode.ToString();
		
		ProfilingReport += pp;
		
		return ProfilingReport;
	}

	public void ToConsole()
	{
		string[] lines = ToString().Split("\n".ToCharArray());

		foreach (string line in lines)
		{
			// Console.WriteLine puts each line of the report on its own line.
			Console.WriteLine(line);
		}
	}

	public void ToFile(string filename)
	{
		StreamWriter sw = new StreamWriter(filename);

		sw.Write(ToString());
		sw.Close();
	}


#endregion

#region //tester methods
	/// <summary>
	/// Spins on a stopwatch for fsec seconds, keeping the thread busy rather than sleeping.
	/// </summary>
	private void Wait(float fsec)
	{
		Stopwatch sw = new Stopwatch();
		sw.Start();

		do
		{
		} while (sw.ElapsedMilliseconds < (fsec * 1000));
	}

	private void ProfilingTest()
	{
		StartProfiling();
		ToConsole();
		ToFile("ProfilingTest");
	}
#endregion
}
