@echo Theme Manager installer: sample file of the theme server stand-in.
