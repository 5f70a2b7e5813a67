/*
 * Converts an HttpMethod to RestSharp's Method by case-insensitive name; unmatched names throw.
 */
using RestSharp;
using System;
using System.Net.Http;

namespace CYTEREN.Domain.Utils;

public static class RestSharpExtensions
{
	public static Method ToRestSharpMethod(this HttpMethod method)
	{
		return Enum.Parse<Method>(method.Method, true);
	}
}
