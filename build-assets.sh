#!/usr/bin/env bash
# Cooks assets/assets.json into assets/cooked/ with the stand-in for Kiln's cooker.
set -e
cd "$(dirname "$0")"
dotnet run --project stubs/KilnHost -- cook .
