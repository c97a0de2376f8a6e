/*
 * Static clipboard access that creates a single board on first use and forwards SetText and
 * GetText to it. The board created is the Android one, which calls static setText and getText
 * methods on a Java class through JNI.
 */
using UnityEngine;
public class UniClipboard {
	private static IBoard _board;
	
	private static IBoard board{
		
		get{
			if (_board == null){
				_board = new AndroidBoard();   // try not popup erroor
			}
			return _board;
		}
		
	}
	
	public static void SetText(string str){
		Debug.Log("SetText");
		board.SetText(str);

	}
	
	public static string GetText(){
		return board.GetText();
	}
}
class EditorBoard : IBoard{
	public void SetText(string str){
		GUIUtility.systemCopyBuffer = str;
	}
	public string GetText(){
		return GUIUtility.systemCopyBuffer;
	}
}

class AndroidBoard : IBoard{
	AndroidJavaClass cb = new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard");
	public void SetText(string str){
		Debug.Log("Set Text At AndroidBoard: " + str);
		cb.CallStatic("setText", str);
	}
	public string GetText(){
		return cb.CallStatic<string>("getText");
	}
}
