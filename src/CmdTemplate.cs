using System.Text;
using UnityEngine;

/// <summary>
/// Each closed subclass T gets its own copy of the static request state, so two different commands
/// can be in flight at once, but a second call on the same command replaces the pending request and
/// callback.
/// </summary>
public class CmdTemplate<T> where T : CmdTemplate<T>
{
	const string RES_BEGIN = "[res]";
	const string RES_END = "[/res]";
	
	//Call
	static WWW www;
	static bool waiting;
	static float accumTime;
	
	static BlackLordRes beRes;
	
	static float lastTime;
	
	static StringBuilder sb = new StringBuilder();
	
	/// <summary>
	/// Signs the payload as "token.data" and then sends "token.data.hash", with the hash
	/// base64-encoded, in the form field dt.
	/// </summary>
	protected static void Call(string data, string operation, string token, BlackLordRes cbfn)
	{
		beRes = cbfn;

		//Aplicamos el HASH
		data = string.Format("{0}.{1}", token, data);

		//Pasamos a base64 el HASH y será lo que se enviará
		string hash = data.Hash().EncodeTo64();

		//Le concatenamos al final el mensage
		string msg = string.Format("{0}.{1}", data, hash);

		//Build del request POST en forma de formulario para enviar al backend
		WWWForm form = new WWWForm();
		form.AddField("op", operation);
		form.AddField("dt", msg);

		//Vamos a enviar el request
		www = new WWW(BlackLordInfo.Instance.GetURL(), form);
		
		if (BlackLordInfo.Instance.showDebugMessages)
		{
			Debug.Log(string.Format("{0}. dt: {1}", typeof(T).Name, msg));
		}
	
		waiting = true;
		accumTime = 0;
		
		// Records the start time so Update can count real elapsed time, unaffected by
		// Time.timeScale.
		lastTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Must be called every frame for each command type, or the callback never fires and the
	/// timeout never counts.
	/// </summary>
	public static void Update()
	{
		//Si estamos a la espera de recibir la respuesta del servidor, llamamos al UPDATE
		if (waiting)
		{
			var delta = Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			
			//Si el request ha respondido
			if (www.isDone)
			{
				// Cleared before the callback runs, so the callback can start a new request of the
				// same type.
				waiting = false;
			
				//Comprobamos que no ha habido error en el request
				if (www.error == null)
				{
					//Convertimos el request de bytes a string
					string res = www.bytes.ASCIIGetString();
				
					//Si se ha parseado correctamente el resultado
					if (res != null)
					{
						//Buscamos el inicio del resultado
						int pos = res.IndexOf(RES_BEGIN);
						//Si exto OK
						if (pos != -1)
						{
							//Extraemos el resultado
							string result = res.Substring(pos + RES_BEGIN.Length, (res.IndexOf(RES_END) - pos - RES_END.Length) + 1);

							//Devolvemos el callback con el resultado
							beRes(true, result);
						}
						else
						{
							//Buscamos si hay Error
							pos = res.IndexOf("[err]");
							//Si hay error, buscamos su inicio
							if (pos != -1)
							{
								//Extraemos el mensaje de error
								string err = res.Substring(pos + "[err]".Length, (res.IndexOf("[/err]") - pos - "[/err]".Length) + 1);

								if (BlackLordInfo.Instance.showDebugMessages)
								{
									Debug.Log(string.Format("{0}. Response: {1}", typeof(T).Name, err));
								}

								//Devolvemos el callback con el error
								beRes(false, err);
							}
							//No se ha encontrado el error, devolveremos el mensaje sin parsear
							else
							{
								if (BlackLordInfo.Instance.showDebugMessages)
								{
									Debug.Log(string.Format("{0}. Error parsing the response from server. Response: {1}", typeof(T).Name, res));
								}
							
								//Devolvemos el error con error de que no se ha podido parsear la respuesta
								beRes(false, string.Format("Error parsing the response from server. Response: {0} Error: {1}", res, www.error));
							}
						}
					}
					//No se ha podido parsear el resultado
					else
					{
						if (BlackLordInfo.Instance.showDebugMessages)
						{
							Debug.Log(string.Format("{0}. Server Response: null", typeof(T).Name));
						}
						
						//Devolvemos el callback con el error
						beRes(false, "The response was null");
					}
				}
				
				//Error del request
				else
				{
					if (BlackLordInfo.Instance.showDebugMessages)
					{
						Debug.Log(string.Format("{0}. Error parsing the response from server. Error: {1}", typeof(T).Name, www.error));
					}
						
					//Devolvemos el callback con el error del request
					beRes(false, www.error);
				}
			}
			//Si el request no ha respondido y nos hemos excedido del timeout
			else
			{
				// Timeout uses accumulated real time since Call, compared against BlackLordInfo
				// timeout in seconds.
				accumTime += delta;
                if (accumTime > BlackLordInfo.Instance.timeout)
				{
					if (BlackLordInfo.Instance.showDebugMessages)
					{
						Debug.Log(string.Format("{0}. Command timeout", typeof(T).Name));
					}
				
					waiting = false;
					www.Dispose();
	
					//Devolvemos el error de timeout
					beRes(false, "Command timeout");
				}
			}
		}	
	}
	
	public static bool IsWaiting()
	{
		return waiting;
	}
	
	/// <summary>
	/// Joins parameters with '.', e.g. ("p1","5") gives "p1.5", so a value containing '.' adds an
	/// extra field on the wire.
	/// </summary>
	protected static string FormatData(params string[] parameters)
	{
		// Shared builder, reset here; not safe for overlapping use.
		sb.Length = 0;
		for (int i = 0, imax = parameters.Length; i < imax; ++i)
		{
			if (i > 0)
			{
				sb.Append('.');
			}
			
			sb.Append(parameters[i]);
		}
		
		return sb.ToString();
	}
}
