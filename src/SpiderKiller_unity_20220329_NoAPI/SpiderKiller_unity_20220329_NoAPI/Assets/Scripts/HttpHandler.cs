/*
 * Keeps a play counter and per-game records, storing them in local JSON files and reporting them
 * through GPHttp. ReadCount loads the info file into jObject, which ReadPcbNo, WriteCount and
 * SendDataServer then read or update. SendDataServer sends a game record and a counting record and
 * keeps a parsed copy of each. When the GPHttp read callback gets a reply containing "err", the
 * matching copy is appended to the "gd" or "ca" array in jGameObject, and SaveLocalData writes
 * that object to disk. ReadLocalData sets the local file name from its argument and reloads both
 * arrays from that file.
 */
using System.Collections;
using System.Net.Json;
using System.Net.NetworkInformation;
using GPHttpUtil;
using UnityEngine;

public class HttpHandler : Singleton<HttpHandler> {
	public int playCount { get; private set; }
	public int gpcIndex { get; private set; }
	
	
	private GPHttp GPHttp;
	private string _sMac;
	
	private JsonObject jObject;
	private JsonObject jGameObject;
	private JsonArrayCollection jGameArray;
	private JsonArrayCollection jCalArray;
	
	private string user;
	private bool _bIsOpenServer;
	
	private JsonObjectCollection _tempJsonG;
	private JsonObjectCollection _tempJsonC;
	
	private bool _bIsBackgroundSend1;
	private bool _bIsBackgroundSend2;
	private bool _bIsSend1;
	private bool _bIsSend2;
	
	private readonly string PATH = @"C:\FentaDor\FentaDor\Launcher\Output";
	private readonly string FILE = @"\69302b7568.qsx";
	private readonly string PATH2 = @"C:\FentaDor\FentaDor\Launcher\Output\Captsq";
	private string FILE2 = ".gvj";
	
	private HttpHandler() {
		GPHttp = new GPHttp();
		GPHttp.SetCallbackReadEnded(OnReceiveData);
	}
	
	/// <summary>
	/// Index 1 stores the counting copy (_tempJsonC) and index 2 stores the game copy (_tempJsonG).
	/// Replies without "err" are only logged.
	/// </summary>
	private void OnReceiveData(int index, string rec) {
		Debug.LogError($"index : {index}, data : {rec}");
		
		if (index == 1) {
			if (rec.Contains("err")) {
				if (jCalArray == null) jCalArray = new JsonArrayCollection {
					new JsonObjectCollection(null, _tempJsonC)
				};
				else {
					// Caps the array at 100000 entries by dropping the oldest entry before adding
					// a new one.
					if (jCalArray.Count == 100000) jCalArray.RemoveAt(0);
					jCalArray.Add(new JsonObjectCollection(null, _tempJsonC));
				}
				
				if (jGameObject != null) {
					var jOC = jGameObject as JsonObjectCollection;
					bool b = false;
					// Replaces an existing "ca" entry so the key is not duplicated. If no entry is
					// found, it is added below.
					for (int i = 0; i < jOC.Count; i++) {
						if (jOC[i].Name.Equals("ca")) {
							jOC[i] = new JsonArrayCollection("ca", jCalArray);
							b = true;
							break;
						}
					}
					
					if(!b) jOC.Add(new JsonArrayCollection("ca", jCalArray));
					jGameObject = jOC;
				}
				else {
					var jOC = new JsonObjectCollection {
						new JsonArrayCollection("ca", jCalArray)
					};
					jGameObject = jOC;
				}
				
				Debug.Log(jGameObject.ToString());
				SaveLocalData();
	
				// Clears the stored copy; the next SendDataServer call sets it again.
				_tempJsonC = null;
			}
		}
		else if (index == 2) {
			if (rec.Contains("err")) {
				if (jGameArray == null) jGameArray = new JsonArrayCollection {
					new JsonObjectCollection(null, _tempJsonG)
				};
				else {
					// Uses the same 100000-entry cap for the game array.
					if (jGameArray.Count == 100000) jGameArray.RemoveAt(0);
					jGameArray.Add(new JsonObjectCollection(null, _tempJsonG));
				}
				
				if (jGameObject != null) {
					var jOC = jGameObject as JsonObjectCollection;
					bool b = false;
					for (int i = 0; i < jOC.Count; i++) {
						if (jOC[i].Name.Equals("gd")) {
							jOC[i] = new JsonArrayCollection("gd", jGameArray);
							b = true;
							break;
						}
					}
					
					if(!b) jOC.Add(new JsonArrayCollection("gd", jGameArray));
					jGameObject = jOC;
				}
				else {
					var jOC = new JsonObjectCollection {
						new JsonArrayCollection("gd", jGameArray)
					};
					jGameObject = jOC;
				}
				
				Debug.Log(jGameObject.ToString());
				SaveLocalData();
				
				_tempJsonG = null;
			}
		}
	}
	
	/// <summary>
	/// Reads playCount, pcbNO and user from the info file into jObject. If pcbNO equals one fixed
	/// value, it sends "S\n" on serial channel 1.
	/// </summary>
	public void ReadCount() {
		string path = $@"{PATH}{FILE}";
		
		jObject = MHJsonParser.Instance.parse(GPHttp.GetGameInformation(path));
		playCount = MHJsonParser.Instance.GetIntegerValue(jObject, "playCount");
		string pcb = MHJsonParser.Instance.GetStringValue(jObject, "pcbNO");
		user = MHJsonParser.Instance.GetStringValue(jObject, "user");

		if (pcb.Equals("00NSMT00000000001JAN2000FENTADOR")) {
			MHSerialInterface.Instance.SendData(1, "S\n");
		}
	}
		
	/// <summary>
	/// Writes the new pcb into jObject and saves the info file. It then sends user, serial and the
	/// stored pcb through UpdateDevice.
	/// </summary>
	public void ReadPcbNo(string pcb) {
		MHJsonParser.Instance.SetObjectValue(jObject, "pcbNO", pcb);

		string path = $@"{PATH}{FILE}";
		GPHttp.SetGameInformation(jObject.ToString(), path);

		JsonObjectCollection j = new JsonObjectCollection {
			new JsonStringValue("user", user),
			new JsonStringValue("serial", MHJsonParser.Instance.GetStringValue(jObject, "serial")),
			new JsonStringValue("pcb", MHJsonParser.Instance.GetStringValue(jObject, "pcbNO"))
		};
		GPHttp.UpdateDevice(j.ToString());
	}

	/// <summary>
	/// For example, with playCount 10, count 3 and a stored gpcIndex of 4, playCount becomes 7 and
	/// gpcIndex becomes 5. Both values are written back to the file.
	/// </summary>
	public void WriteCount(int count) {
		playCount -= count;

		gpcIndex = MHJsonParser.Instance.GetIntegerValue(jObject, "gpcIndex");
		gpcIndex++;
		MHJsonParser.Instance.SetObjectValue(jObject, "gpcIndex", gpcIndex);

		string path = $@"{PATH}{FILE}";
		
		MHJsonParser.Instance.SetObjectValue(jObject, "playCount", playCount);
		GPHttp.SetGameInformation(jObject.ToString(), path);
	}
	
    public void SendDataServer(string gametype, int score, int time, int counting, BetterList<float[]> m_listPushData) {
		// Reads the MAC address of the first network interface once and caches it for later calls.
		if (_sMac == null) _sMac = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();
		
		// Each float[] becomes a nested numeric array, so two pushes of three floats give
		// [[a,b,c],[d,e,f]].
		JsonArrayCollection ja = new JsonArrayCollection();
		for (int i = 0; i < m_listPushData.size; i++) {
			var d = m_listPushData[i];
			JsonArrayCollection sc = new JsonArrayCollection();
			
			for (int k = 0; k < d.Length; k++) {
				sc.Add(new JsonNumericValue(null, d[k]));
			}
			
			ja.Add(sc);
		}

		string serial = MHJsonParser.Instance.GetStringValue(jObject, "serial");
		string pcbNO = MHJsonParser.Instance.GetStringValue(jObject, "pcbNO");
		
		JsonObjectCollection j = new JsonObjectCollection {
			new JsonStringValue("gametype", gametype),
			new JsonStringValue("user", user),
			new JsonNumericValue("index", gpcIndex),
			new JsonStringValue("serial", serial),
			new JsonStringValue("pcb", pcbNO),
			new JsonStringValue("mac", _sMac),
			new JsonNumericValue("gamescore", score),
			new JsonNumericValue("gameplaytime", time),
			new JsonArrayCollection("data", ja)
		};
		
		GPHttp.WriteGameData(j.ToString());
		// Keeps a parsed copy so an "err" reply on index 2 can store this record locally.
		_tempJsonG = MHJsonParser.Instance.parse(j.ToString()) as JsonObjectCollection;

		// Each RemoveAt(6) shifts the next item into slot 6, removing gamescore, gameplaytime and
		// data in turn. Then counting is appended after mac.
		j.RemoveAt(6); j.RemoveAt(6);j.RemoveAt(6);
		j.Add(new JsonNumericValue("counting", counting));
		
		GPHttp.WriteCountingData(j.ToString());
		_tempJsonC = MHJsonParser.Instance.parse(j.ToString()) as JsonObjectCollection;

		j.Clear();
		j = null;
	}

	/// <summary>
	/// Writes all of jGameObject to PATH2 plus FILE2, creating the folder first if it is missing.
	/// </summary>
	public void SaveLocalData() {
		string path = $@"{PATH2}{FILE2}";

		if (!System.IO.Directory.Exists(PATH2)) {
			System.IO.Directory.CreateDirectory(PATH2);
		}
		
		GPHttp.SetGameInformation(jGameObject.ToString(), path);
	}

	public void ReadLocalData(string n) {
		// Puts a backslash and n in front of the current FILE2, so an initial ".gvj" with n "A"
		// becomes "\A.gvj".
		FILE2 = $@"\{n}{FILE2}";
		string path = $@"{PATH2}{FILE2}";
		
		if (!System.IO.Directory.Exists(PATH2)) {
			return;
		}
		
		if (System.IO.File.Exists(path)) {
			jGameObject = MHJsonParser.Instance.parse(GPHttp.GetGameInformation(path));
			JsonObjectCollection jOC = jGameObject as JsonObjectCollection;
			// The loaded arrays replace the in-memory ones, so later "err" replies append to the
			// saved history.
			jGameArray = jOC["gd"] as JsonArrayCollection;
			jCalArray = jOC["ca"] as JsonArrayCollection;
		}
	}

	/// <summary>
	/// Yields nothing; the enumerator finishes on its first step.
	/// </summary>
	public IEnumerator LoopSendLocalData() {
		yield break;
	}
}
