using RestSharp;
using System.Net.Http;

namespace CYTEREN.Domain.Utils;

public static class RestSharpExtensions
{
	public static Method ToRestSharpMethod(this HttpMethod method)
	{
		return (Method)(object)method;
	}
}
