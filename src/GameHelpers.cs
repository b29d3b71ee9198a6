/*
 * Static helpers for diagnostics, geometry and files: naming a caller from the stack trace, the
 * angle of a 2D vector, gzip-compressing one file into another through the CopyTo chunk loop, and
 * writing a file's bytes out as Base64 text. The file helpers log errors to the Unity console
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;

public static class GameHelpers
{
	/// <summary>
	/// Frame 0 is this method and frame 1 its caller, so frame 2 is whoever called the caller; with
	/// fewer than three frames it returns "~n/a".
	/// </summary>
	public static string GetCallingMethod()
	{
		StackTrace stackTrace = new StackTrace();
		StackFrame[] frames = stackTrace.GetFrames();
		if (frames.Count() > 2)
		{
			MethodBase method = frames[2].GetMethod();
			return method.DeclaringType?.ToString() + "." + method.Name;
		}
		return "~n/a";
	}

	/// <summary>
	/// Angle in radians from the positive x axis, from -π to π; (0, 1) gives π/2.
	/// </summary>
	public static float Direction(this Vector2 Vector)
	{
		return Mathf.Atan2(Vector.y, Vector.x);
	}

	public static void GZipFile(string inputFileName, string outputFileName)
	{
		try
		{
			FileStream fileStream = new FileStream(inputFileName, FileMode.Open);
			FileStream fileStream2 = File.Create(outputFileName);
			GZipOutputStream gZipOutputStream = new GZipOutputStream(fileStream2);
			CopyTo(fileStream, gZipOutputStream);
			fileStream.Close();
			gZipOutputStream.Close();
			fileStream2.Close();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(ex.ToString() + " \n" + ex.Message + " \n" + ex.StackTrace + " \n\n");
		}
	}

	/// <summary>
	/// Copies in 32 KB chunks until Read returns 0; neither stream is flushed or closed here.
	/// </summary>
	public static void CopyTo(this Stream input, Stream output)
	{
		byte[] buffer = new byte[32768];
		int count;
		while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, count);
		}
	}

	public static void EncodeWithCharArray(string inputFileName, string outputFileName)
	{
		FileStream fileStream;
		byte[] inArray;
		try
		{
			fileStream = new FileStream(inputFileName, FileMode.Open, FileAccess.Read);
			inArray = new byte[fileStream.Length];
			fileStream.Read(inArray, 0, (int)fileStream.Length);
			fileStream.Close();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogWarning(ex.Message);
			return;
		}
		// Base64 needs four chars per three bytes, rounded up to a multiple of four: 4 bytes give
		// 5.33, truncated to 5, then padded to 8.
		long charCount = (long)(4.0 / 3.0 * inArray.Length);
		if (charCount % 4 != 0)
		{
			charCount += 4 - charCount % 4;
		}
		char[] base64Chars = new char[charCount];
		try
		{
			Convert.ToBase64CharArray(inArray, 0, inArray.Length, base64Chars, 0);
		}
		catch (ArgumentNullException)
		{
			UnityEngine.Debug.LogWarning("Binary data array is null.");
			return;
		}
		catch (ArgumentOutOfRangeException)
		{
			UnityEngine.Debug.LogWarning("Char Array is not large enough.");
			return;
		}
		try
		{
			StreamWriter streamWriter = new StreamWriter(outputFileName, false, Encoding.ASCII);
			streamWriter.Write(base64Chars);
			streamWriter.Close();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogWarning(ex.Message);
		}
	}
}
