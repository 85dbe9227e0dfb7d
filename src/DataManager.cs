/*
 * Loads the game's core data libraries through Addressables and holds them for other code to read.
 * Initialize is a coroutine that fetches each asset in turn, waiting on every handle before
 * starting the next. It sets InitializationStatus to INITIALIZED only after the last load, so
 * callers should wait for that status. Assets tagged with the preLoadAssets label are kept in a
 * list and released when this object is destroyed, unless the application is quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LaundryBear;


public class DataManager : ServiceSingleton<DataManager>, IService
{
    public static bool IsExitingApplication = false;

    public string Name => "Data Manager";
    public ServiceLocator.ServiceInitializationStatus InitializationStatus { get; private set; }

    [SerializeField] DataLibrary dataLibrary;
    [SerializeField] UILibrary uiLibrary;
    [SerializeField] SaveableReferencesList saveRefs;
    [SerializeField] ItemLibrary itemLibrary;
    [SerializeField] FullItemLibrary fullItemLibrary;
    private IList<UnityEngine.Object> preLoadAssetHandles;

    public DataLibrary DataLibrary { get { return dataLibrary; } }

    public IEnumerator Initialize()
    {
        InitializationStatus = ServiceLocator.ServiceInitializationStatus.INITIALIZING;

        AsyncOperationHandle<DataLibrary> dataRequest = Addressables.LoadAssetAsync<DataLibrary>("Assets/Data/Libraries/DataLibrary.asset");
        yield return dataRequest;
        dataLibrary = dataRequest.Result;

        //Load the dev settings as asset directly to data library so that any class can reference it
        var request = Resources.LoadAsync<DeveloperSettings>("DeveloperSettings");
        yield return request;
        dataLibrary.devSettings = (request.asset as DeveloperSettings);

        AsyncOperationHandle<SaveableReferencesList> saveRefRequest = Addressables.LoadAssetAsync<SaveableReferencesList>("Assets/Data/Libraries/SaveableReferencesList.asset");
        yield return saveRefRequest;
        saveRefs = saveRefRequest.Result;

        AsyncOperationHandle<ItemLibrary> itemRequest = Addressables.LoadAssetAsync<ItemLibrary>("Assets/Data/Libraries/ItemLibrary.asset");
        yield return itemRequest;
        itemLibrary = itemRequest.Result;

        AsyncOperationHandle<FullItemLibrary> fullItemRequest = Addressables.LoadAssetAsync<FullItemLibrary>("Assets/Data/Libraries/FullItemLibrary.asset");
        yield return fullItemRequest;
        fullItemLibrary = fullItemRequest.Result;

        AsyncOperationHandle<UILibrary> uiRequest = Addressables.LoadAssetAsync<UILibrary>("Assets/Data/Libraries/UILibrary.asset");
        yield return uiRequest;
        uiLibrary = uiRequest.Result;

        // load all assets that match a label
        AsyncOperationHandle<IList<UnityEngine.Object>> preloadRequests = Addressables.LoadAssetsAsync<UnityEngine.Object>("preLoadAssets",obj => {} );
        yield return preloadRequests;
        preLoadAssetHandles = preloadRequests.Result;

        InitializationStatus = ServiceLocator.ServiceInitializationStatus.INITIALIZED;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // Unity calls OnApplicationQuit before OnDestroy when quitting, so the flag set there
        // skips the release during shutdown.
        if(IsExitingApplication == false && preLoadAssetHandles != null) {
            // Release preloaded assets 
            Addressables.Release(preLoadAssetHandles);
        }
    }

    public UILibrary UILibrary { get { return uiLibrary; } }
    public SaveableReferencesList SaveRefs() { return saveRefs; }
    public ItemLibrary ItemLibrary() { return itemLibrary; }
    public FullItemLibrary FullItemLibrary() { return fullItemLibrary; }
    void OnApplicationQuit()
    {
        IsExitingApplication = true;
    }

}
