/*
 * Lists save games and runs the caller's action when one is clicked. Unless allowUnsupportedBuilds
 * is set, incompatible saves are shown disabled. A remove button appears when any incompatible
 * save exists; after confirmation it deletes their files and closes the window. RemoveSave drops
 * one entry and redraws, and Close and RefreshDisplay both unload unused assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Save/load panel that shows list of all save games
	/// </summary>
	public class SaveLoadWindowScript : WindowPanelBaseScript
	{
		public static SaveLoadWindowScript Instance { get; protected set; }
		
		[SerializeField] private SaveGameAutolistScript savesAutoList;
		[SerializeField] private TextButtonSlabScript removeIncompatibleButton;

		protected List<SaveGameMetadata> saves;

		public void Initialize(string title, List<SaveGameMetadata> saves, bool allowUnsupportedBuilds, Action<SaveGameMetadata> onClickAction)
		{
			Initialize(title);
			Instance = this;
			this.saves = saves;
			savesAutoList.Initialize(saves);
			// A null predicate is used when unsupported builds are allowed, leaving every row
			// enabled.
			savesAutoList.shouldEnable = allowUnsupportedBuilds ? null : new Func<SaveGameMetadata, bool>(x => x.IsCompatible());
			// Failures while checking compatibility are logged, so the click actions below are
			// still wired up.
			try
			{
				removeIncompatibleButton.gameObject.SetActive(!saves.IsEmpty(x => !x.IsCompatible()));
				removeIncompatibleButton.Initialize(null, UnityActions.CreateLeftClick(RemoveIncompatibleClicked));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("Error checking for incompatible saves");
			}

			savesAutoList.getActions = x => new UnityActions()
			{
				onClick = () =>
				{
					onClickAction(x);
				}
			};
		}

		public void RemoveSave(SaveGameMetadata save)
		{
			saves.Remove(save);
			RefreshDisplay();
		}

		public override void Close()
		{
			Resources.UnloadUnusedAssets();
			base.Close();
		}

		private void RemoveIncompatibleClicked()
		{
			PanelManagerScript.OpenYesNoWindow(TextUtils.GetText("windows.saveload.delete-incompatible") + "?", TextUtils.GetText("windows.saveload.delete-incompatible-hover"), null, (value) =>
			{
				if (value)
				{
					foreach (var newSave in saves.Where(x => !x.IsCompatible()))
					{
						// Only the files are deleted; the list is not updated, and the window
						// closes instead of redrawing.
						SaveGameSystem.DeleteGame(newSave.fileName);
					}

					Close();
				}
			});
		}

		protected override void RefreshDisplay()
		{
			savesAutoList.ResetDisplay();
			Resources.UnloadUnusedAssets();
		}
	}
}
