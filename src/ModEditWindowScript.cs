using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ModEditWindowScript : WindowPanelBaseScript
	{
		[SerializeField]
		private TMP_InputField title;
		
		[SerializeField]
		private TMP_InputField description;
		
		[SerializeField]
		private TMP_InputField uid;
		
		[SerializeField]
		private TMP_InputField creator;
		
		[SerializeField]
		private TMP_InputField tags;
		
		[SerializeField]
		private Button saveButton;
		
		[SerializeField]
		private Image previewSprite;
		
		[SerializeField]
		private WidgetDropdownTextSelect visibilityDropdown;
		
		[SerializeField]
		private Button uploadButton;
		
		[SerializeField]
		private Slider uploadProgressSlider;

		[SerializeField]
		private GameObject clickBlocker;

		[SerializeField]
		private Button cancelButton;

		[SerializeField]
		private TextMeshProUGUI resultText;
		
		private MyModInfo selectedMod;
		private Steamworks.CGameID gameID;
		private Steamworks.CallResult<Steamworks.CreateItemResult_t> itemCreatedCallback;
		private Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t> itemUploadedCallback;

		private bool firstInit = true;

		private Action onGotUid;

		public void Initialize(MyModInfo selectedMod)
		{
			this.Initialize(TextUtils.GetText("modding.edit-title"));
			this.selectedMod = selectedMod;
			
			var visOptions = new List<String>();
			visOptions.Add(TextUtils.GetText("modding.visibility-option." + MyModInfo.Visibility.Private));
			visOptions.Add(TextUtils.GetText("modding.visibility-option." + MyModInfo.Visibility.FriendsOnly));
			visOptions.Add(TextUtils.GetText("modding.visibility-option." + MyModInfo.Visibility.Public));

			visibilityDropdown.Initialize("", new [] { "0", "1", "2" }, visOptions.ToArray(), null, null, (int)selectedMod.visibility);

			if (firstInit)
			{
				firstInit = false;
				
				saveButton.SetOnClick(SaveMod);
				uploadButton.SetOnClick(Upload);
				cancelButton.SetOnClick(Close);
				
				if (!SteamManager.Initialized)
				{
					uploadButton.gameObject.SetActive(false);
				}
			}

			if (SteamManager.Initialized)
			{
				gameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());
				
				itemCreatedCallback = Steamworks.CallResult<Steamworks.CreateItemResult_t>.Create(OnItemCreated);
				itemUploadedCallback = Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t>.Create(OnItemSubmitted);
				
				Debug.Log("Steam Initialized. Game ID: " + gameID + ". User ID: " + Steamworks.SteamUser.GetSteamID());
			}
			else
			{
				ShowError(TextUtils.GetText("modding.steam-not-initialized"));
			}

			LoadMod(selectedMod);
		}

		private void LoadMod(MyModInfo selectedMod)
		{
			title.text = selectedMod.title;
			description.text = selectedMod.description;
			uid.text = selectedMod.uid.ToString();
			creator.text = selectedMod.creatorName;
			tags.text = String.Join(",", selectedMod.tags);
			previewSprite.sprite = selectedMod.image;

			// reset the possibly-changed gui elements
			title.interactable = true;
			description.interactable = true;
			uploadButton.interactable = true;
			saveButton.interactable = true;
			creator.interactable = true;
			tags.interactable = true;
			resultText.text = "";
			uploadProgressSlider.gameObject.SetActive(false);
			clickBlocker.gameObject.SetActive(false);
		}

		private void GetUid()
		{
			#if !UNITY_WEBGL
			
			if (!SteamManager.Initialized || gameID.m_GameID == 0)
			{
				ShowError(TextUtils.GetText("modding.steam-not-initialized"));
				return;
			}
			
			var handle = Steamworks.SteamUGC.CreateItem(gameID.AppID(), Steamworks.EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			itemCreatedCallback.Set(handle);
			#endif
		}
		
		private void OnItemCreated(Steamworks.CreateItemResult_t result, bool ioError)
		{
			#if !UNITY_WEBGL
			if (ioError)
			{
				ShowError(TextUtils.GetText("modding.io-error", "CreateItem"));
				clickBlocker.SetActive(false);
				onGotUid = null;
				return;
			}
			
			Debug.Log("Create item returned with result: " + result.m_eResult);

			if (Steamworks.EResult.k_EResultOK != result.m_eResult)
			{
				ShowError(TextUtils.GetText("modding.error", "CreateItem", result.m_eResult));
				clickBlocker.SetActive(false);
				onGotUid = null;
				return;
			}

			selectedMod.uid = result.m_nPublishedFileId.m_PublishedFileId;
			uid.text = selectedMod.uid.ToString();
			SaveMod();

			if (onGotUid != null)
			{
				onGotUid();
				onGotUid = null;
			}
			#endif
		}
		
		private void SaveMod()
		{
			StreamWriter sw = File.CreateText(selectedMod.modFolder + Path.DirectorySeparatorChar + "ModConfig.json");

			selectedMod.title = title.text;
			selectedMod.description = description.text;
			selectedMod.visibility = (MyModInfo.Visibility)visibilityDropdown.SelectedIndex;
			selectedMod.creatorName = creator.text;
			selectedMod.tags = String.IsNullOrEmpty(tags.text) ? new String[0] : tags.text.Split(',').Select(x => x.Trim()).ToArray();
			
			try
			{
				sw.WriteLine("{");
				sw.WriteLine(string.Format("\ttitle: \"{0}\",", selectedMod.title.EscapeStringToJson()));
				sw.WriteLine(string.Format("\tdesc: \"{0}\",", selectedMod.description.EscapeStringToJson()));
				sw.WriteLine(string.Format("\tuid: \"{0}\",", selectedMod.uid.ToString()));
				sw.WriteLine(string.Format("\tvisibility: \"{0}\",", (int)selectedMod.visibility));
				sw.WriteLine(string.Format("\tcreator: \"{0}\",", selectedMod.creatorName.EscapeStringToJson()));
				sw.WriteLine(string.Format("\ttags: \"{0}\",", String.Join(",", selectedMod.tags)));
				sw.WriteLine("}");
				
				sw.Flush();
				ShowSuccess(TextUtils.GetText("modding.saved"));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				sw.Close();
			}
		}

		private void ShowError(string error)
		{
			Debug.LogError(error);
			resultText.text = GameUtils.GetTextWithColor(error, "#E27D7F");
		}
		
		private void ShowSuccess(string msg)
		{
			Debug.Log(msg);
			resultText.text = GameUtils.GetTextWithColor(msg, "#7DE286");
		}
		
		private void Upload()
		{
			SaveMod();
			
			if (!SteamManager.Initialized || gameID.m_GameID == 0)
			{
				ShowError(TextUtils.GetText("modding.steam-not-initialized"));
				return;
			}
			
			if (!Validate())
				return;

			PanelManagerScript.OpenStringInput("", TextUtils.GetText("modding.enter-patch-notes", selectedMod.title, selectedMod.visibility), "", (string patchNotes) =>
			{
				UploadConfirmed(patchNotes);
			}).SetMultiLine(true);
		}

		private bool Validate()
		{
			if (selectedMod.image == null)
			{
				ShowError(TextUtils.GetText("modding.missing-preview"));
				return false;
			}

			var titleLength = selectedMod.title.ToCharArray().Length;
			if (titleLength < 5 || titleLength > 128)
			{
				ShowError(TextUtils.GetText("modding.wrong-title-size"));
				return false;
			}

			var descLength = selectedMod.description.ToCharArray().Length;
			if (descLength < 30 || descLength > 6000) // in steam the length is presumably 8000 but we restricted it to prevent people from putting the mod description inside of the edit box..
			{
				ShowError(TextUtils.GetText("modding.wrong-desc-size"));
				return false;
			}

			if (selectedMod.tags.Length < 1)
			{
				ShowError(TextUtils.GetText("modding.missing-tags"));
				return false;
			}

			foreach (var tag in selectedMod.tags)
			{
				if (tag.Length < 4 || tag.Length > 32)
				{
					ShowError(TextUtils.GetText("modding.wrong-tag-size"));
					return false;
				}
			}

			if (selectedMod.creatorName.Length < 4 || selectedMod.creatorName.Length > 32)
			{
				ShowError(TextUtils.GetText("modding.wrong-creator-size"));
				return false;
			}

			return true;
		}

		private void UploadConfirmed(string uploadNotes)
		{
			#if !UNITY_WEBGL

			clickBlocker.SetActive(true);

			if (selectedMod.uid == 0)
			{
				onGotUid = () => { UploadConfirmed(uploadNotes); };
				GetUid();
				return;
			}

			var pid = new Steamworks.PublishedFileId_t(selectedMod.uid);

			var updateHandler = Steamworks.SteamUGC.StartItemUpdate(gameID.AppID(), pid);

			var previewLocation = selectedMod.modFolder + Path.DirectorySeparatorChar + "preview.png";
			Debug.Log("mod path: " + selectedMod.modFolder);
			Debug.Log("preview path: " + previewLocation);
				
			Steamworks.SteamUGC.SetItemTitle(updateHandler, selectedMod.title);
			Steamworks.SteamUGC.SetItemDescription(updateHandler, selectedMod.description);
			Steamworks.SteamUGC.SetItemVisibility(updateHandler, selectedMod.visibility);
			Steamworks.SteamUGC.SetItemContent(updateHandler, selectedMod.modFolder);
			Steamworks.SteamUGC.SetItemTags(updateHandler, selectedMod.tags.ToList());
			if (File.Exists(previewLocation))
			{
				Steamworks.SteamUGC.SetItemPreview(updateHandler, previewLocation);
			}
			
			ShowSuccess(TextUtils.GetText("modding.uploading"));
			var apiCall = Steamworks.SteamUGC.SubmitItemUpdate(updateHandler, uploadNotes);
			itemUploadedCallback.Set(apiCall);

			StartCoroutine(UploadProgressCoroutine(updateHandler));
			
			#endif
		}
		
		private void OnItemSubmitted(Steamworks.SubmitItemUpdateResult_t result, bool ioError)
		{
			void EndUpdate()
			{
				uploadProgressSlider.gameObject.SetActive(false);
				clickBlocker.gameObject.SetActive(false);

				StopAllCoroutines();
			}
			
			if (ioError)
			{
				ShowError(TextUtils.GetText("modding.io-error", "UploadItem"));
				EndUpdate();
				return;
			}
			
			Debug.Log("Upload item returned with result: " + result.m_eResult);

			if (Steamworks.EResult.k_EResultOK != result.m_eResult)
			{
				ShowError(TextUtils.GetText("modding.error", "UploadItem", result.m_eResult));
				EndUpdate();
				return;
			}

			ShowSuccess(TextUtils.GetText("modding.upload-complete"));
			EndUpdate();

			if (result.m_bUserNeedsToAcceptWorkshopLegalAgreement)
			{
				PanelManagerScript.OpenYesNoWindow(null, TextUtils.GetText("modding.license-required"),
				                                   null, (bool val) =>
				                                   {
					                                   if (val)
					                                   {
						                                   var url = "steam://url/CommunityFilePage/" + selectedMod.uid;
						                                   Steamworks.SteamFriends.ActivateGameOverlayToWebPage(url);
					                                   }
				                                   });
			}
		}

		private IEnumerator UploadProgressCoroutine(Steamworks.UGCUpdateHandle_t updateHandler)
		{
			uploadProgressSlider.gameObject.SetActive(true);
			clickBlocker.gameObject.SetActive(true);

			do
			{
				ulong bytesProcessed, bytesTotal;

				Steamworks.SteamUGC.GetItemUpdateProgress(updateHandler, out bytesProcessed, out bytesTotal);

				uploadProgressSlider.value = (float)bytesProcessed / (float)bytesTotal;

				if (bytesTotal > 0 && bytesProcessed >= bytesTotal)
					yield break;

				yield return null;
			} while (true);
		}
	}
}
