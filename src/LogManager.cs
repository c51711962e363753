/*
 * Captures each Unity log message into three static text buffers: logs gets one numbered line per
 * message, errors only errors, exceptions and asserts with stack traces, and stackTraces every
 * message with its stack trace. Messages containing a blacklisted substring are dropped before
 * numbering.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class LogManager : MonoSingleton<LogManager>
{
	public static string errors, logs, stackTraces;
	static int countLogs;

	[HideInInspector]
	public string blackListConditions;
	List<string> blackList;

	protected override void Awake()
	{
        base.Awake ();
		Application.logMessageReceived += HandleException;

		blackList = new List<string> ();
		errors = string.Empty;
		logs = string.Empty;
		stackTraces = string.Empty;
	}

	void Start()
	{
		// An empty entry, as from a trailing ';', matches every message because Contains("") is
		// true.
		if (blackListConditions != string.Empty)
			blackList.AddRange (blackListConditions.Split(';'));
	}

	bool CheckBlackList(string condition)
	{
		foreach (var item in blackList)
		{
			if (condition.Contains(item))
				return true;
		}

		return false;
	}

	void HandleException(string condition, string stackTrace, LogType type)
	{
		if(CheckBlackList(condition))
			return;

		string typeStr = type.ToString();

		// Error becomes "LOG ERROR", Assert "ASSERT ERROR", Exception "EXCEPTION"; Log and Warning
		// keep their case.
		if (type == LogType.Error)
			typeStr = "Log " + typeStr;
		else if (type == LogType.Assert)
			typeStr += " Error";
		
		typeStr = ((type == LogType.Log) || (type == LogType.Warning)) ? typeStr : typeStr.ToUpper();
		countLogs ++;
		logs += "\n\t" + countLogs + "\t\t[" + typeStr + "] " + GetCondition(condition, type);

		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
		{
			errors += "\n\t" + countLogs + "\t\t[" + typeStr + "] " + GetCondition(condition, type);
			errors += GetStackTrace(stackTrace).TrimEnd();
		}

		stackTraces += "\n\t" + countLogs + "\t\t[" + typeStr + "] " + GetCondition(condition, type);
		stackTraces += GetStackTrace(stackTrace);
	}

	string GetCondition(string condition, LogType type)
	{
		string cdt = string.Empty;
		string blank = string.Empty;
		int i = 0;

		// Continuation lines are padded by the raw type name length plus 3, so 10 spaces for
		// Warning.
		for (int n = 0; n < type.ToString().Length + 3; n ++)
			blank += " ";

		foreach (string v in Regex.Split(condition.Trim(), "\r\n|\r|\n"))
		{
			if (i == 0)
				cdt += v;
			else
				cdt += "\n\t\t\t" + blank + v;

			i ++;
		}

		return cdt;
	}

	static string GetStackTrace(string st)
	{
		string str = string.Empty;

		// Each stack line, including a trailing empty one, gets a newline and fixed indentation.
		foreach (string v in Regex.Split(st, "\r\n|\r|\n"))
			str += "\n\t\t\t   " + v;

		return str;
	}
}
