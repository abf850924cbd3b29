namespace OutfitManager.Services;
