/*
 * Read-only view of one test's outcome: its state, message, logs, duration, identity, and flags
 * for executed, success and ignored.
 */
using UnityTest;

public interface ITestResult
{
	TestResultState ResultState
	{
		get;
	}

	string Message
	{
		get;
	}

	string Logs
	{
		get;
	}

	bool Executed
	{
		get;
	}

	string Name
	{
		get;
	}

	string FullName
	{
		get;
	}

	string Id
	{
		get;
	}

	bool IsSuccess
	{
		get;
	}

	double Duration
	{
		get;
	}

	string StackTrace
	{
		get;
	}

	bool IsIgnored
	{
		get;
	}
}
