/*
 * Saves the shared static SaveData to a slot file with a BinaryFormatter, and loads it back. A
 * load then reloads, through StoryManager, the level stored in that data.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System;

public class SaveLoadManager : MonoBehaviour
{ 
	public static SaveData data = new SaveData();
	private string currentFilePath = "slot0.sav";

	public static SaveLoadManager Get( )
	{
		GameObject manager = GameObject.FindGameObjectWithTag("SaveLoadManager");
		if (manager == null)
			manager = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/saveLoadManager"));
		return manager.GetComponent<SaveLoadManager> ();
	}

	public void Save( ) 
	{
		Debug.Log ("Default save");
		Save (currentFilePath);
	}

	public void Save( string filePath) 
	{
		// Lets the data refresh its fields before they are written; FileMode.Create overwrites an
		// existing slot.
		data.PreSaveUpdate();
		Debug.Log ("Saving to " + filePath);
		Stream stream = File.Open( filePath, FileMode.Create );
		BinaryFormatter bFormatter = new BinaryFormatter();	
		bFormatter.Binder = new VersionDeserializationBinder(); 
		bFormatter.Serialize( stream, data );
		stream.Close();
	}
	
	public bool HasSave( )
	{
		return File.Exists( currentFilePath );
	}

	public void Load( )
	{
		Load (currentFilePath);
	}

	public void Load( string filePath) 
	{
		StartCoroutine (LoadFade (filePath));
	}

	private IEnumerator LoadFade( string filePath )
	{
		// Arguments are evaluated left to right, so LoadSaveDataOnly replaces data before
		// data.PostLoadUpdate is bound. If the load fails, the title menu loads and the callback
		// stays bound to the old data.
		StoryManager.Get().LoadLevel ( LoadSaveDataOnly (filePath) ? SaveData.level : "titleMenu", new StoryManager.CallbackFinish(data.PostLoadUpdate));
		yield return null;
	}

	public void LoadLevel( string level )
	{
		StoryManager.Get().LoadLevel (level);
	}

	/// <summary>
	/// Returns false and leaves data untouched when the file is missing or deserialization throws.
	/// </summary>
	public bool LoadSaveDataOnly( string filePath )
	{
		if ( File.Exists( filePath ) ) 
		{
			//Load game from file
			Stream stream = File.Open( filePath, FileMode.Open );
			if(stream != null)
			{
				try
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					binaryFormatter.Binder = new VersionDeserializationBinder(); 
					SaveData loadedData = (SaveData)binaryFormatter.Deserialize( stream );
					stream.Close();
					data = loadedData;
					return true;
				}
				catch (Exception)
				{
					stream.Close();
					return false;
				}
			}
		}
		return false;
	}
}

public sealed class VersionDeserializationBinder : SerializationBinder 
{ 
	public override Type BindToType( string assemblyName, string typeName )
	{ 
		if ( !string.IsNullOrEmpty( assemblyName ) && !string.IsNullOrEmpty( typeName ) ) 
		{ 
			Type typeToDeserialize = null; 
			
			// The recorded assembly name is dropped and the type is looked up in the running
			// assembly, so saved types still resolve when that assembly's full name differs; empty
			// names yield null.
			assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
			
			// The following line of code returns the type. 
			typeToDeserialize = Type.GetType( String.Format( "{0}, {1}", typeName, assemblyName ) ); 
			
			return typeToDeserialize; 
		} 
	    return null; 
	} 
}
