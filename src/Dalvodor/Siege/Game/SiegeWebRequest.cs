using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A POST of JSON to GameMaster.serverUrl + path with the player in X-Player-Id. The call is awaited on a
	/// Task from a coroutine on GameMaster, and its answer is handed on in a later frame, never inside the
	/// caller; a failed call logs a warning and calls nothing.
	/// </summary>
	public abstract class SiegeWebRequest
	{
		private static readonly HttpClient client = new HttpClient();

		protected string playerId = GameMaster.instance.playerId;

		protected void Post<T>(string path, object body, Action<T> onAnswer)
		{
			string json = body as string ?? JsonConvert.SerializeObject(body);
			var request = new HttpRequestMessage(HttpMethod.Post, GameMaster.instance.serverUrl + path)
			{
				Content = new StringContent(json, Encoding.UTF8, "application/json")
			};
			request.Headers.Add("X-Player-Id", playerId);
			GameMaster.instance.StartCoroutine(Await(path, Call(request), onAnswer));
		}

		private static async Task<string> Call(HttpRequestMessage request)
		{
			using (HttpResponseMessage response = await client.SendAsync(request))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsStringAsync();
			}
		}

		private static IEnumerator Await<T>(string path, Task<string> call, Action<T> onAnswer)
		{
			do
			{
				yield return null;
			}
			while (!call.IsCompleted);
			if (call.IsFaulted)
			{
				Debug.LogWarning(path + " failed: " + call.Exception.GetBaseException().Message);
				yield break;
			}
			if (onAnswer != null)
			{
				onAnswer(JsonConvert.DeserializeObject<T>(call.Result));
			}
		}
	}
}
